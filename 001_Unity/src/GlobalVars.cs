/*
 * Holds the game's settings and session state in one MonoBehaviour that stores itself in the
 * static instance during Awake, so other classes and the static helpers here reach operator
 * options, player data and UI references through it. Settings move between fields and SaveData
 * keys in pairs. LoadSettings reads each key with the current field as the fallback, clamps or
 * rescales it, then ends with SaveSettings writing every value back. LoadPrefs first layers the
 * defaults, installed and update prefs files into SaveData and then calls LoadSettings. Coins from
 * EnterCoin become InGameCredits through the coin, credit and bonus ratios, and QueryCreditsMet
 * checks those credits against the current song. Mobile login runs as coroutines that send a
 * request, split a slash-separated reply and pass a separator-joined record to Login, which fills
 * the static player fields; Logout and ResetPlayerinfo clear them again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Detectors;
using Facebook.Unity;
using System;

[System.Serializable]
public partial class GlobalVars : MonoBehaviour {
    /// <summary>
    /// Set to this component in Awake. Static members such as ChangeState, GetVenueID and
    /// ResetCoins reach instance fields and methods through it, so they depend on Awake having run
    /// first.
    /// </summary>
    [System.NonSerialized]
    public static GlobalVars instance;
    public string majorVersion;
    public string gameVersion;
    [System.NonSerialized]
    public static string numVersion;
    /// <summary>
    /// LoadSettings overwrites the operator options below from SaveData keys in the options-game,
    /// options-coin(s) and options-coin-redemption groups, passing each field's current value as
    /// the fallback. Inspector values therefore matter only until a key has been saved.
    /// </summary>
    [Header("Operator Values")]
    public bool lowerDifficultyOnDeath = true;
    public bool lowerDifficultyForExperts;
    public bool playMenuMusic = true;
    public bool playAttract = true;
    public bool noSkinChangeOnEasy = true;
    public bool noSpeedChangeOnEasy = true;
    public bool changeSpeeds = true;
    public bool changeNoteskins = true;
    public bool holdBackToQuit = true;
    /// <summary>
    /// SaveSettings stores this under options-game-graceperiodint as a rounded int of the value
    /// times 10000, so 15 is written as 150000.
    /// </summary>
    [Tooltip("how long a player has to quit before losing their credits")]
    public float timeToFreeCancel = 15f;
    public TMP_FontAsset[] languageFonts;
    /// <summary>
    /// Saved times 10000 under options-game-abandonperiodint. LoadArcadeDefaults sets it to 0 for
    /// the korea region and to 30 for every other region.
    /// </summary>
    [Tooltip("how long the machine will play a track with no input before quitting")]
    public float quitAfterAbandonedFor = 30;
    /// <summary>
    /// When set, QueryCreditsMet passes without checking credits, and UpdateCounters shows VIP in
    /// place of the gold count. LoadSettings clears it whenever no player is logged in.
    /// </summary>
    public bool freePlay;
    /// <summary>
    /// The number of coins that must collect before EnterCoin turns them into creditsPerCoin
    /// credits. LoadSettings raises it to at least 1, so every conversion step in EnterCoin uses a
    /// positive amount.
    /// </summary>
    public int coinsPerCredit = 2;
    /// <summary>
    /// Credits granted for each full group of coinsPerCredit coins. It also multiplies
    /// gracesPerCredit when EnterCoin adds graces.
    /// </summary>
    public int creditsPerCoin;
    /// <summary>
    /// Every creditExtra purchased credits earn one bonus credit, counted through
    /// extraCreditCounter in EnterCoin. 0 turns the bonus off, and LoadSettings raises negative
    /// values to 0.
    /// </summary>
    public int creditExtra;
    /// <summary>
    /// Upper limit on InGameCredits.ArcadeCredits, enforced by EnterCoin. A value of 0 or less
    /// means there is no limit.
    /// </summary>
    [System.NonSerialized]
    public static int creditMax;
    public bool priceSummary = true;
    [Tooltip("the machine will set a speed equal to the difficulty of a song.")]
    public bool autoSpeedSetting = true;
    public bool showHowToPlay = true;
    /// <summary>
    /// GetModelAndRegion sets this to Model.Mobile on every settings load. ReturnCoin and the
    /// showWireless fallback in LoadSettings both test it for Model.Andamiro.
    /// </summary>
    public Model machineModel = Model.Alrovel;
    public bool showWireless;
    /// <summary>
    /// SaveSettings stores the mode as 1 for wired, 2 for wireless and 0 for anything else, and
    /// LoadSettings maps those codes back.
    /// </summary>
    public NetworkMode networkMode = NetworkMode.offline;
    public string networkSSID;
    public string networkMAC;
    public string networkPass;
    /// <summary>
    /// volume and volumeAttract are saved as fixed-point ints of the value times 10000, so 0.5 is
    /// stored as 5000.
    /// </summary>
    public float volume = 0.5f;
    public float volumeAttract = 0.5f;
    /// <summary>
    /// Money value of one coin, recorded with each coin log entry. It is saved times 10000, so 0.25
    /// is written as 2500.
    /// </summary>
    public float valuePerCoin = 0.25f;
    public bool multiEnabled = true;
    public bool multiOnlineEnabled = true;
    /// <summary>
    /// Gates CheckRedemptionError, which returns false at once when redemption is off.
    /// </summary>
    public bool redemptionEnabled;
    public bool redemptionInHardMode;
    public bool redemptionWinnerTakesAll;
    public bool redemptionRoulette = true;
    public int redemptionSpins = 2;
    public int redemptionTickets = 5;
    /// <summary>
    /// Multiplies each entry of redemptionAmounts to build the prize table used by
    /// CalculateProbabilities.
    /// </summary>
    public float redemptionMult = 5;
    /// <summary>
    /// Takes the sixth and last prize slot in CalculateProbabilities, after the five scaled
    /// amounts.
    /// </summary>
    public float redemptionJackpot = 1000;
    [System.NonSerialized]
    public static int redemptionSpinsDue;
    /// <summary>
    /// Base prize amounts. CalculateProbabilities copies them into a six-slot table whose last slot
    /// is the jackpot, so this array must hold at most five entries.
    /// </summary>
    public int[] redemptionAmounts = new int[] {1, 2, 3, 5, 10};
    /// <summary>
    /// One chance per prize slot, filled by CalculateProbabilities. The six entries sum to 1 and
    /// line up with the five scaled amounts followed by the jackpot.
    /// </summary>
    public float[] redemptionChances = new float[6];
    /// <summary>
    /// Tickets still owed. CheckRedemptionError appends this value to its error text.
    /// </summary>
    public int redemptionPrizeDue;
    // The won ticket value still to count into redemptionPrizeDue (SongSelect.UpTickInterval).
    [System.NonSerialized]
    public static int currentTicketValue;
    public int redemptionSkillLow = 1;
    public int redemptionSkillHigh = 10;
    /// <summary>
    /// Index into coinNameText, used by GetCoinName. LoadMobileLockedSettings fixes it at 5, so
    /// coinNameText needs at least six entries.
    /// </summary>
    [System.NonSerialized]
    public static int coinName;
    /// <summary>
    /// When this is above 0, IncreaseTimeInactive does not flag the machine inactive as long as the
    /// current song's credits are met. SaveSettings stores it as an int, so any fraction is
    /// dropped.
    /// </summary>
    public float timerSelect;
    public float timerEvaluation;
    /// <summary>
    /// Seconds left on the countdown, written each frame by TimerCountdown and clamped at 0. While
    /// it is above 0, IncreaseTimeInactive keeps timeInactive at 0.
    /// </summary>
    [System.NonSerialized]
    public static double timerRemaining;
    public bool disableControlsUntilPaid;
    public bool enableAttractSonglist = true;
    public bool showMascots = true;
    /// <summary>
    /// Copied into playerSortType by LoadSettings and by Logout.
    /// </summary>
    public SongSortOrder defaultSortType = SongSortOrder.CategoryOrder;
    public bool unlockAllSongs;
    [Header("Console Values")]
    public bool onScreenController;
    public bool noTwoHitsFast;
    public bool noThreeHits;
    public bool noTwoHits;
    public bool centerNotes;
    public bool stereoAudio;
    public bool bluetoothController;
    /// <summary>
    /// Sixteen slots that line up index for index with bluetoothKeys. A slot holds the key's name
    /// when bluetoothKeys has a key there, or the raw text that HelperMethods.ParseKey did not
    /// recognize.
    /// </summary>
    public string[] bluetoothSettings = new string[16];
    /// <summary>
    /// Parsed key for each controller button. KeyCode.None marks a slot whose text lives only in
    /// bluetoothSettings. SetBTDefaults writes one slot per entry of
    /// InputOptions.instance.neonButtons, so that count must not exceed 16.
    /// </summary>
    public KeyCode[] bluetoothKeys = new KeyCode[16];
    public bool canBuyTracks;
    public int minLevelForBonusCoins;
    public int bonusCoins;
    [System.NonSerialized]
    public static string mobileEvalShowSongInfo;
    [System.NonSerialized]
    public static bool simpleWorldTexture;
    [System.NonSerialized]
    public static int firstStartupValue = 0;
    [Header("Player mods")]
    public bool altScreenDisplay;
    /// <summary>
    /// Saved with the device settings and set by SetMod. Unlike proMode and tripleMode, ClearMods
    /// does not reset it.
    /// </summary>
    public bool miniMode;
    /// <summary>
    /// SaveSettings turns tripleMode into a lanes value of 3, quadMode into 4 and neither into 5.
    /// LoadSettings turns only a stored 3 back into triple mode.
    /// </summary>
    public bool tripleMode;
    public bool quadMode;
    public bool proMode;
    public bool unlockAllSongsMode;
    [System.NonSerialized]
    public static bool playerPrefersPro;
    public SongSortOrder playerSortType = SongSortOrder.CategoryOrder;
    public bool autoOffset = true;
    public double autoOffsetAmount;
    [Header("Quality variables")]
    public bool use3dWheel = true;
    public bool use2dNotes;
    public bool spinningNotes = true;
    public bool notePhysics = true;
    public bool colorExplosions = true;
    /// <summary>
    /// Selects the shader brightness that ChangeQualityShaders applies: 1.8 for 3D materials and
    /// 1.5 for 2D materials when set, and 1 for both otherwise.
    /// </summary>
    public bool lowQuality;
    /// <summary>
    /// LoadSettings clamps this to 0..3. The mobile defaults use 3, except two listed device models
    /// that get 2 and 1.
    /// </summary>
    public int lodMin;
    /// <summary>
    /// Stored as its enum int and clamped to 0..2 on load, so only the first three enum values can
    /// come back from SaveData.
    /// </summary>
    public NotesOnScreenLevel maxNotesOnScreen = NotesOnScreenLevel.Medium;
    /// <summary>
    /// Shared material assets whose _Brightness property ChangeQualityShaders sets. A change here
    /// affects every renderer that uses them.
    /// </summary>
    public Material[] unlitMaterial3D;
    public Material[] unlitMaterial2D;
    /// <summary>
    /// Kept as a 0..1 fraction but saved as a whole percent: 0.75 is stored as 75 and read back as
    /// 75/100, so any precision finer than 0.01 is lost.
    /// </summary>
    public float laneFlashAlpha = 0.5f;
    [Header("Debug vars")]
    public TextMeshProUGUI debugText;
    [System.NonSerialized]
    public static bool debugShowTouchBoxes;
    [System.NonSerialized]
    public static bool debugRecordGameFPS;
    [System.NonSerialized]
    public static bool debugMode;
    [System.NonSerialized]
    public static bool editMode;
    [Header("System variables")]
    public bool fixedInputDetection;
    /// <summary>
    /// Separator between fields inside a login reply. AttemptMobileLogin uses it to join the record
    /// it passes to Login, which splits on the literal "**", so the two must match.
    /// </summary>
    public string textStringSeparator = "**";
    public string highScoreFileName = "neonfm_highscores";
    /// <summary>
    /// Sets the size of highScoreRank once, when the class is initialized. The array keeps that
    /// length, so this count must not grow afterwards or ResetHighScoreRanks would index past the
    /// end.
    /// </summary>
    [System.NonSerialized]
    public static int highScoreCount = 5;
    /// <summary>
    /// highScoreRank holds the rank numbers 1..highScoreCount, refilled at Start by
    /// ResetHighScoreRanks.
    /// </summary>
    [System.NonSerialized]
    [Header("Song select variables (dynamic)")]
    public static int[] highScoreRank = new int[highScoreCount];
    public string linuxDataPath;
    public float logoutButtonHoldTime = 1f;
    public float serviceButtonHoldTime = 0.1f;
    public float gameplayButtonHoldTime = 0.15f;
    /// <summary>
    /// Number of one-second IncreaseTimeInactive ticks before the machine is flagged inactive.
    /// </summary>
    public float timeAttract = 180;
    public int loadsUntilReload = 1;
    public string[] networkModeContent;
    public float worldSpinSpeed = 5;
    public bool showVideos = true;
    /// <summary>
    /// Rebuilt from the saved regioncode by GetModelAndRegion and by SaveSettings.
    /// LoadArcadeDefaults picks the korea-specific offsets and quit settings based on it.
    /// </summary>
    public Region region;
    [System.NonSerialized]
    public static bool regionOnlyAttract = true;
    public bool showMarquee = true;
    public float timeBetweenOnlineConnectionChecks = 600;
    public float timeBetweenOfflineConnectionChecks = 60;
    public bool needCreditsForVolume;
    public bool fakeTicketProcessing;
    /// <summary>
    /// Lang keys, one per coin name, indexed by coinName.
    /// </summary>
    public string[] coinNameText;
    public float centerNoteRotation;
    public float centerNoteExplodeVector;
    [Header("System variables (dynamic)")]
    public int gamesSinceStartup;
    public int loadsSinceStartup;
    [System.NonSerialized]
    public static bool acceptingCoins = true;
    /// <summary>
    /// Coins counted toward the next credit. After EnterCoin converts a full group it is below
    /// coinsPerCredit. It is persisted as temp-coins.
    /// </summary>
    [System.NonSerialized]
    public static int coins;
    public int bufferLength = 1024;
    public int numBuffers = 4;
    /// <summary>
    /// False while RestartAudio stops, unloads and resets the audio system, and true again once
    /// that finishes.
    /// </summary>
    [System.NonSerialized]
    public static bool audioSystemReady = true;
    [System.NonSerialized]
    public static bool scheduledReboot;
    [System.NonSerialized]
    public static string externalip;
    [System.NonSerialized]
    public static string internalip;
    [System.NonSerialized]
    public static bool online;
    [System.NonSerialized]
    public static bool onServer;
    [System.NonSerialized]
    public static UNETPlayer netPlayerCom;
    [System.NonSerialized]
    public static UNETGame netGameCom;
    /// <summary>
    /// Set by Login and cleared by Logout.
    /// </summary>
    [System.NonSerialized]
    public static bool samePlayer;
    /// <summary>
    /// Fields of the last login record as split by Login. At least 18 are read.
    /// </summary>
    public string[] loginEach;
    [System.NonSerialized]
    public static string[] lastGameScores;
    /// <summary>
    /// Seconds without activity. IncreaseTimeInactive raises it once per second and zeroes it while
    /// the countdown timer runs.
    /// </summary>
    [System.NonSerialized]
    public static float timeInactive;
    /// <summary>
    /// Mirrors the temp-inactive SaveData flag. FlagInactive writes the flag and rechecks volume
    /// only when this value changes.
    /// </summary>
    [System.NonSerialized]
    public static bool machineInactive;
    [System.NonSerialized]
    public static int playerID;
    /// <summary>
    /// Loaded by GetMachineID and sent inside each login record that AttemptMobileLogin builds.
    /// </summary>
    [System.NonSerialized]
    public static int machineID;
    [System.NonSerialized]
    public static int venueID;
    [System.NonSerialized]
    public static string playerName;
    [System.NonSerialized]
    public static string playerUser;
    [System.NonSerialized]
    public static float playerGameScore;
    [System.NonSerialized]
    public static float playerNoteScore;
    [System.NonSerialized]
    public static int playerLevel;
    /// <summary>
    /// Obscured flag read through HelperMethods.Decrypt. When it is true, GetScoreUnlockBanner and
    /// GetNextUnlockBanner return null and UnlockUserRequest does nothing.
    /// </summary>
    [System.NonSerialized]
    public static ObscuredBool playerUnlockAll = false;
    [System.NonSerialized]
    public static int playerNextBadge;
    [System.NonSerialized]
    public static int playerXPLastLevel;
    /// <summary>
    /// SetXP shows playerXPNextLevel minus playerNoteScore as the XP the player still needs.
    /// </summary>
    [System.NonSerialized]
    public static int playerXPNextLevel;
    [System.NonSerialized]
    public static int playerXPNextBadge;
    [System.NonSerialized]
    public static bool playerHasProScore;
    [System.NonSerialized]
    public static int playerSongCount;
    [System.NonSerialized]
    public static int playerDifficulty;
    [System.NonSerialized]
    public static int playerDifficultyCategory;
    [System.NonSerialized]
    public static float playerBestScore;
    [System.NonSerialized]
    public static float playerBestPercent;
    [System.NonSerialized]
    public static string venueName;
    [System.NonSerialized]
    public static string venueUser;
    [System.NonSerialized]
    public static string venuePlayer;
    [System.NonSerialized]
    public static bool inverseScreen;
    [System.NonSerialized]
    public static bool pendingIPCheck;
    [System.NonSerialized]
    [Header("Manufacturing tweaks")]
    public static int[] manuFlipRGB = new int[8];
    [System.NonSerialized]
    public static bool usbEnabled = true;
    [System.NonSerialized]
    [Tooltip("replaced by the venue name after the machine goes online")]
    public static string defaultHighScoreName = "NEON";    //replaced by the venue name after the machine goes online
    /// <summary>
    /// GetVenueID overwrites this with the stored venue player name.
    /// </summary>
    [System.NonSerialized]
    public static string defaultPlayerName = "Neon";
    [System.NonSerialized]
    public static string[] popularSonglist;
    [System.NonSerialized]
    public static bool useAttractSonglist;
    [System.NonSerialized]
    public static Dictionary<string, string> availableSongs = new Dictionary<string, string>();
    [System.NonSerialized]
    public static Dictionary<string, Region> songRegions = new Dictionary<string, Region>();
    [System.NonSerialized]
    public static bool calibrationMode;

    [Header("Gameplay variables")]
    public float minScore = 5;      //minimum tap that counts as valid, also minimum hit for a valid note.
    public float maxScore = 10; //maximum tap that counts as valid, also judgment points for a perfect hit.
    public float holdScore = 1; //judgment amount for holding a note (this is summed as we hold down)
    public float proMisses = 10; //judgment amount for each tap for the game to count a miss whne in pro mode.
    public float proFailsafeSecs = 10;   //seconds of tolerance for pro mode detection. if player has not yet failed after this many seconds, they do not qualify for pro mode failure merely by holding two buttons, and must try to play the song.
    public float maxMissEasy = 0.6f;    //allowable miss (base approx. 1) for easier topscreen notes
    public float maxMissHard = 0.2f;
    public float maxMissHardMobile = 0.4f;
    public float maxMissHoldMulti = 2.0f;       //multiplayer bonus miss points when using holds
    public float maxMiss = 1f;          //allowable miss (base approx. 1) for harder topscreen notes
    public float[] hitWindowMult = new float[5];
    public float[] timingWindows = new float[4];
    public float timingPerfectTrue;
    public float timingPerfect;
    public float timingGood;
    public float timingBad;
    public float timingMiss;
    public float globalHandicap;
    public float mobileWindowHandicap;
    public float lifeMaximum = 5f;
    public float[] lifeLoss;
    [Tooltip("this will be proportional to how 'good' the hit is")]
    public float[] lifeGain;
    [Tooltip("how long it takes for the lifebar to fill back up after difficulty drop")]
    public float lifeRespawnTime = 4f;
    /// <summary>
    /// LoadDefaultUserOptions restores playerNoteSpeed and the SongOptions multiplier to this
    /// value.
    /// </summary>
    public float defaultNoteSpeed = 1f;
    /// <summary>
    /// LoadSettings clamps the stored quarter-step speed to plus or minus 4 times maxNoteSpeed.
    /// With 10, stored values stay within -40..40, which become speeds of -10..10.
    /// </summary>
    public float maxNoteSpeed = 10f;
    public float speedChangeAmount = 0.25f;
    [Tooltip("how long the player has to hold the 'quit' button in gameplay")]
    public float holdQuitTime = 3f;
    [Tooltip("how many frames to run in gameplay before the song starts (helps sync)")]
    public int preheatGameplayFrames = 60;
    [Tooltip("disables notes faster than half-notes. for timing tests.")]
    public bool beatNotesOnly;
    public bool drawHoldNoteConnectors = true;
    public bool imperfectAutoplayTiming = true;
    public bool hideAutoplayMessage;
    [System.NonSerialized]
    public static bool pauseState;
    /// <summary>
    /// EnterCoin raises this by gracesPerCredit for each credit it grants, bonus credits included.
    /// </summary>
    [System.NonSerialized]
    public static int gracesRemaining;
    /// <summary>
    /// Saved under options-game-gracespercredit. LoadArcadeDefaults sets it to 1.
    /// </summary>
    [System.NonSerialized]
    public static int gracesPerCredit = 1;
    [System.NonSerialized]
    public static float timerDifficulty = 5f;
    public bool particlesEnabled = true;
    public bool bounceCombo = true;
    [Tooltip("Alternate keyboard layout (don't use zsxdc)")]
    public bool altKeyboard;
    public bool holdsEnabled = true;
    public moveMethod noteMoveMethod = moveMethod.absolutetime;
    public bool useMultiplayerPrediction;
    [Header("Gameplay variables (dynamic)")]
    public float videoOffset;
    public float inputOffset;
    public float musicOffset;
    public float audioOffset;
    public float footageOffset;
    /// <summary>
    /// ClearMods zeroes this once gameplay has ended.
    /// </summary>
    public float userOffset;
    public float waitSecsAfterSong = 1f;
    [System.NonSerialized]
    public static bool autoplay;
    [System.NonSerialized]
    public static bool replay;
    /// <summary>
    /// Note speed multiplier, saved in quarter steps: 1.25 is written as 5 and read back as 5/4. A
    /// speed off the quarter grid is truncated toward zero when saved.
    /// </summary>
    [System.NonSerialized]
    public static float playerNoteSpeed;

    [Header("Song select variables")]
    public bool showUnselectableSongs;
    public bool showHiddenSongs;
    public bool showUnlicensedSongs;
    public bool showUnfinishedSongs;
    /// <summary>
    /// Zeroed by Login and by every FlagInactive(false), so any activity restarts the attract wait.
    /// </summary>
    [System.NonSerialized]
    public static float attractWaitElapsed;
    public float netGameAbandonTime = 3f;
    public float menuMusicSyncRate = 0.25f;
    public float menuMusicSyncReps = 4f;
    public int multiGameCount = 5;
    [System.NonSerialized]
    public static float lobbyEndSecs = 5;     // Time until song starts
    [System.NonSerialized]
    public static float lobbyStartSecs = 5;     // Time until song starts
    [System.NonSerialized]
    public static float multiQueueTime = 30;    // Time until song is rolled initially
    [System.NonSerialized]
    public static int[] multiIconThreshold = {1, 2, 20};
    /// <summary>
    /// Login switches attractWaitPreview to the login value, and ResetPlayerinfo switches it back
    /// to the logout value.
    /// </summary>
    public float attractWaitPreviewLogout = 30;
    public float attractWaitPreviewLogin = 60;
    [System.NonSerialized]
    public static float attractWaitPreview = 30f;
    public float attractWaitBetweenSamples = 20;
    public int attractSampleAfter = 2;
    public float forceFailedNetgameAfter = 5;
    public int bioCharactersPerLine = 80;
    [System.NonSerialized]
    public static string lastHighScoreTitle;
    [System.NonSerialized]
    public static List<string> attractSonglist = new List<string>();

    /// <summary>
    /// One string array per upcoming song. ShowComingSoonItems reads index 1 as a yy-MM-dd date, 3
    /// as the genre, 4, 5 and 6 as the title prefix, title and suffix, and 7 as the artist.
    /// ShowLoadingScreen needs at least two entries before it shows the coming-soon variant.
    /// </summary>
    [System.NonSerialized]
    public static List<string[]> upcomingSongData = new List<string[]>();
    /// <summary>
    /// Banners indexed like upcomingSongData. A missing or null entry shows unknownBanner instead.
    /// </summary>
    [System.NonSerialized]
    public static List<Texture2D> upcomingSongBanner = new List<Texture2D>();

    [System.NonSerialized]
    public static int tempLastPlayer;
    /// <summary>
    /// Current flow state. ChangeState sets it and also resets the login and mobile buttons to
    /// match.
    /// </summary>
    [System.NonSerialized]
    public static state playerstate = state.startup;
    /// <summary>
    /// Current screen. The gameplay value delays ClearMods, blocks the account window and changes
    /// what Login and EnterCoin do.
    /// </summary>
    [System.NonSerialized]
    public static screen playerscreen = screen.startup;
    [System.NonSerialized]
    public static string streamingAssetsPath;
    [System.NonSerialized]
    public static string accessPath;

    [Header("Objects and Materials")]
    public Material qrMaterial;
    /// <summary>
    /// SetAvatar replaces this with a new copy of itself before assigning a downloaded texture, so
    /// the material asset set in the inspector keeps its own texture.
    /// </summary>
    public Material avatarMaterial;
    public Texture2D playerAvatar;
    [Tooltip("LOGIN: container for the logged-out items?")]
    public GameObject playerLoginPrompt;
    [Tooltip("LOGIN: container for the logged-in items?")]
    public GameObject playerLoginItems;
    [Tooltip("LOGIN: text for the player's name that shows when logged in")]
    public TextMeshProUGUI playerLoginName;
    [Tooltip("LOGIN: gamescore for the player")]
    public TextMeshProUGUI playerGamescoreText;
    [Tooltip("LOGIN: object for the 'logout' button that shows when logged in")]
    public GameObject playerLogoutPrompt;
    public GameObject alertObject;
    public RectTransform arcadeMenuWindow;
    public Transform mobileLoginButton;
    public Transform mobileAccountInfo;
    public Transform mobileCancelButton;
    public Transform mobileCoinsButton;
    public Transform mobileSettingsButton;
    public RectTransform mobileLogoutWindow;
    public RectTransform mobileLoginWindow;
    public RectTransform mobileSpecialRegisterWindow;
    public RectTransform mobileRegisterWindow;
    public RectTransform mobilePurchaseWindow;
    public RectTransform mobileSongPacksWindow;
    public Transform mobilePauseButton;
    public GameObject[] mobilePauseIcons;
    public GameObject mobilePauseText;
    public TextMeshProUGUI mobileLoginName;
    public UnityEngine.UI.Image mobileAvatar;
    public Sprite mobileAvatarSprite;
    /// <summary>
    /// Set once a custom avatar download starts. While it is set, SetAvatar leaves the avatar
    /// alone. ResetPlayerinfo clears it.
    /// </summary>
    [System.NonSerialized]
    public static bool playerAvatarCustom;
    /// <summary>
    /// Obscured logged-in flag read through HelperMethods.Decrypt. Login sets it and Logout clears
    /// it.
    /// </summary>
    [System.NonSerialized]
    public static ObscuredBool playerLogin = false;
    /// <summary>
    /// Login sets this only when the player logs in outside a single or network game. Logout clears
    /// it.
    /// </summary>
    [System.NonSerialized]
    public static bool playerNoTroll;
    /// <summary>
    /// Platform variants of the score text. Start picks index 1 of this array and of the other
    /// *Platforms arrays.
    /// </summary>
    public TextMeshProUGUI[] playerGamescoreTextPlatforms;
    public TextMeshProUGUI mobileGoldCredits;
    public TextMeshProUGUI mobileSilverCredits;
    public TextMeshProUGUI redemptionError;
    public UnityEngine.UI.RawImage qrObject;
    public TextMeshProUGUI qrLabel;
    public TextMeshProUGUI coinMenuText;
    public TextMeshProUGUI coinMenuMinimumText;
    public TextMeshProUGUI coinMenuExtraText;
    public TextMeshProUGUI coinMenuSongText;
    public TextMeshProUGUI[] menuUILabels;
    public GameObject menuObject;
    public GameObject neonLogo;
    public GameObject neonLogoBottom;
    public GameObject updateMessage;
    public RectTransform timer;
    public TextMeshProUGUI timerLabel;
    public TextMeshProUGUI timerTime;
    public TextMeshProUGUI timerTimeMS;
    public Transform modsTrans;
    public GameObject[] mods;
    public Sprite[] modsImages;
    public Vector2 dimensionsBanner;
    public Vector2 dimensionsBackground;
    public Vector2 dimensionsSonginfo;
    public Vector2 dimensionsCharacter;
    public Vector2 dimensionsCDTitle;
    public Vector2 dimensionsLabel;
    public UnityEngine.UI.Image[] logoSplash;
    public UnityEngine.UI.Shadow logoShadow;
    public TextMeshProUGUI gameplayTitleLabel;
    public TextMeshProUGUI gameplayHighScoreLabel;
    public TextMeshProUGUI[] pauseResumeText;
    /// <summary>
    /// Two images that slide in and out together for every loading screen. HideLoadingScreen clears
    /// their sprites when it hides them.
    /// </summary>
    public UnityEngine.UI.Image[] loadingObject;
    public GameObject multiLoadingObject;
    public GameObject genericLoadingObject;
    public GameObject songLoadingObject;
    /// <summary>
    /// True from the start of ShowLoadingScreen until HideLoadingScreen has finished.
    /// </summary>
    [System.NonSerialized]
    public static bool loadingScreenShowing;
    public TextMeshProUGUI songProgressDisplay;
    public GameObject comingSoonObject;
    public Transform comingSoonLights;
    public Transform[] comingSoonItems;
    public TextMeshProUGUI[] comingSoonDates;
    public TextMeshProUGUI[] comingSoonGenres;
    public TextMeshProUGUI[] comingSoonTitles;
    public TextMeshProUGUI[] comingSoonArtists;
    public UnityEngine.UI.RawImage[] comingSoonBanners;
    public Texture2D unknownBanner;
    public Transform comingSoonBackground;
    /// <summary>
    /// SetSongProgressDisplay appends this to the loading text. Argument 0 is the percent with two
    /// decimals, and arguments 1 and 2 are the loaded and total song counts.
    /// </summary>
    private string progressFormat = " <color=#00AAFF><mspace=1.4em>{0:F2}</mspace>% (<mspace=1.4em>{1}/{2})</mspace></color>";
    /// <summary>
    /// Local y of each coming-soon item before ShowComingSoonItems drops it by its jump distance.
    /// HideLoadingScreen puts the items back using these values.
    /// </summary>
    private float[] comingSoonItemsInitialLocation;
    /// <summary>
    /// Slide distance and time currently in use. ShowLoadingScreen sets them to the normal pair
    /// (1080, 0.2 s) or the coming-soon pair (2200, 0.4 s), and HideLoadingScreen slides out with
    /// the same pair.
    /// </summary>
    private float loadScreenMoveDistance = 1080;
    private float loadScreenMoveDistanceNormal = 1080;
    private float loadScreenMoveDistanceComingSoon = 2200;
    private float loadScreenMoveTime = 0.2f;
    private float loadScreenMoveTimeNormal = 0.2f;
    private float loadScreenMoveTimeComingSoon = 0.4f;
    public GameObject insufficientFunds;
    public TextMeshProUGUI insufficientFundsText;

    [Header("Web URLs")]
    public ObscuredString webPrefixURL;
    public ObscuredString prefixURL;
    public ObscuredString baseURL;
    public ObscuredString gameURL;
    public ObscuredString gamePass;

    [Header("Inherits")]
    public SongInfo song;

    public TMP_InputField userNameField;
    public TMP_InputField passwordField;
    public TextMeshProUGUI loginButtonText;
    public TextMeshProUGUI closeButtonText;

    public TMP_InputField regUsernameField;
    public TMP_InputField regPasswordField;
    public TMP_InputField regPasswordMatchField;
    public TMP_InputField regEmailField;
    /// <summary>
    /// Shared by the error messages and the registration success message. Each sets
    /// loginErrorHeader and loginErrorText before showing the popup.
    /// </summary>
    public GameObject loginErrorPopup;
    public TextMeshProUGUI loginErrorText;
    public TextMeshProUGUI loginErrorHeader;

    /// <summary>
    /// Seconds between LoadExternalPrefs polls.
    /// </summary>
    private float loadPrefsRate = 5;

    public TextMeshProUGUI[] xpTextPlatforms;
    public UnityEngine.UI.Image[] medalImagePlatforms;
    public TextMeshProUGUI[] medalTextPlatforms;
    public TextMeshProUGUI[] xpRemainingTextPlatforms;

    /// <summary>
    /// Chosen from the *Platforms arrays in Start and written by SetXP.
    /// </summary>
    TextMeshProUGUI xpText;
    TextMeshProUGUI xpRemainingText;
    public UnityEngine.UI.Image medalImage;
    TextMeshProUGUI medalText;

    /// <summary>
    /// Score unlock goals, kept in the order they were added. SongInfo.unlockGoals stores indexes
    /// into this list, so the list must not be reordered or trimmed without rebuilding those goals
    /// through PopulateUnlockGoals.
    /// </summary>
    public List<ScoreUnlockCondition> scoreUnlockConditions = new List<ScoreUnlockCondition>();
    Texture2D scoreUnlockBanner;
    [System.NonSerialized]
    public static bool showKoreanSongs;
    [System.NonSerialized]
    public static bool alertRedemption;
    [System.NonSerialized]
    public static bool machineIDSet;
    /// <summary>
    /// Written by the CalcCreditsCoinsNeeded methods. coinsNeeded is this count times
    /// coinsPerCredit.
    /// </summary>
    [System.NonSerialized]
    public static int creditsNeeded;
    [System.NonSerialized]
    public static int coinsNeeded;
    /// <summary>
    /// Purchased credits since the last bonus or the last AcceptCredit. Each time it reaches
    /// creditExtra, EnterCoin grants a bonus credit and subtracts creditExtra.
    /// </summary>
    [System.NonSerialized]
    public static int extraCreditCounter;
    /// <summary>
    /// Set by the first coin-to-credit conversion so that later calls to that conversion do
    /// nothing.
    /// </summary>
    public bool fixApplied;
    /// <summary>
    /// Counts the free and bonus credits added by EnterCoin. ResetCoins zeroes it.
    /// </summary>
    public int extraCredits = 0;
    /// <summary>
    /// When this is set and coins are accepted again, EnterCoin resyncs the coin counters and drops
    /// that coin instead of counting it.
    /// </summary>
    [System.NonSerialized]
    public static bool coinSlotWasDisabled;

    /// <summary>
    /// Unscaled time at which TimerCountdown reaches zero.
    /// </summary>
    double timeFinal;
    float timerMS = 0;
    Vector3 timerInitialPosition;
    [System.NonSerialized]
    public static double globalTime;
    int globalTimeErrors;
    /// <summary>
    /// Once HideCompanyLogo sets this, ShowCompanyLogo stops at its next frame and later hide calls
    /// return at once.
    /// </summary>
    bool hidingLogo;

    private StringBuilder prefsWriteString = new StringBuilder();
    /// <summary>
    /// Reused buffer for the comma-joined Bluetooth settings that SaveSettings writes.
    /// </summary>
    private StringBuilder btString = new StringBuilder();
    /// <summary>
    /// While this is set, CheckUpdate skips applying prefs.txt.
    /// </summary>
    private bool installingUpdate;
    /// <summary>
    /// Last dispenser count and the unscaled time it last changed. CheckRedemptionError uses the
    /// pair to detect a count stuck for 5 seconds.
    /// </summary>
    private int lastTicketCount;
    private double lastTicketChange;
    /// <summary>
    /// Login name and password, either typed or set by registration. They stay unchanged while
    /// loggingIn or registering is set.
    /// </summary>
    string un = string.Empty;
    string pw = string.Empty;
    /// <summary>
    /// Busy flags that block new login or registration requests, and text entry, while a request
    /// runs.
    /// </summary>
    private bool loggingIn;
    string registerUsername = string.Empty;
    string registerPassword = string.Empty;
    string registerPasswordMatch = string.Empty;
    string registerEmailAddress = string.Empty;
    private bool registering;
    /// <summary>
    /// Set during the ResumeGame countdown. PauseGame and ResumeGameImmediate do nothing while it
    /// is set.
    /// </summary>
    bool resumingGame;
    /// <summary>
    /// Limits CheckWaitingForConfirmationCoro to one shake animation at a time.
    /// </summary>
    public bool animatingCheckWaitingForConfirmation;
    /// <summary>
    /// Blocks a second unlock-all request until HandleUnlockUserRequest has ended.
    /// </summary>
    bool unlockRequestInProcess;
    [System.NonSerialized]
    public static int songsLocked;
    [System.NonSerialized]
    public static int songsUnlocked;

    /// <summary>
    /// Holds one level unlock per player level. AddSongLevelUnlock replaces any earlier entry for
    /// the same level.
    /// </summary>
    Dictionary<int, LevelUnlockCondition> songUnlocksByLevel = new Dictionary<int, LevelUnlockCondition>();
    Texture2D nextUnlockBanner;
    /// <summary>
    /// Level of the next unlock above the player's level. It is -1 when there are no level unlocks
    /// and -2 when every level unlock has already been passed.
    /// </summary>
    public int nextUnlock = -1;
    public string nextUnlockName = string.Empty;
    /// <summary>
    /// The type passed to the last ShowLoadingScreen call. HideLoadingScreen uses it to add the
    /// coming-soon wait and to restore item positions.
    /// </summary>
    [System.NonSerialized]
    public static LoadScreenType lastLoadScreenType = LoadScreenType.Loading;
    /// <summary>
    /// Prevents HideLoadingScreen from running twice at once. forceHideLoadingScreenRequest ends
    /// the coming-soon wait early and is cleared when hiding finishes.
    /// </summary>
    bool hideLoadingScreenInProgress;
    bool forceHideLoadingScreenRequest;

    /// <summary>
    /// Sets _Brightness on each shared unlit material: higher values in low-quality mode, and 1 for
    /// every material otherwise. LoadSettings calls this after the quality flags are read.
    /// </summary>
    public virtual void ChangeQualityShaders()
    {
        Material tempMat = null;
        if(lowQuality)
        {
            foreach(Material i in unlitMaterial3D)
            {
                tempMat = i;
                tempMat.SetFloat("_Brightness", 1.8f);
            }
            foreach(Material i in unlitMaterial2D)
            {
                tempMat = i;
                tempMat.SetFloat("_Brightness", 1.5f);
            }
        }
        else
        {
            foreach(Material i in unlitMaterial3D)
            {
                tempMat = i;
                tempMat.SetFloat("_Brightness", 1f);
            }
            foreach(Material i in unlitMaterial2D)
            {
                tempMat = i;
                tempMat.SetFloat("_Brightness", 1f);
            }
        }
    }
    /// <summary>
    /// Polls a SaveData flag every loadPrefsRate seconds through an Invoke that reschedules itself.
    /// When the flag reads 1, LoadSettings reloads every option and writes the flag back to 0, so
    /// each request is applied once. The key is created as 0 first so the check always has a stored
    /// value.
    /// </summary>
    public virtual void LoadExternalPrefs()
    {
        if(!SaveData.HasKey("external-prefs-update"))
            SaveData.SetInt("external-prefs-update", 0);

        if(SaveData.GetInt("external-prefs-update") == 1)
            LoadSettings();

        Invoke("LoadExternalPrefs", loadPrefsRate);
    }

    /// <summary>
    /// Maps the stored regioncode to a Region: -1 is all, 1 usa, 2 korea, 3 uk, and anything else
    /// none, so a missing key also gives none. The model is then set to Model.Mobile.
    /// </summary>
    public virtual void GetModelAndRegion()
    {
        //setup up region
        int regioncode = SaveData.GetInt("regioncode", 0);
        switch(regioncode)
        {
            case -1:
                region = Region.all;
                break;
            case 1:
                region = Region.usa;
                break;
            case 2:
                region = Region.korea;
                break;
            case 3:
                region = Region.uk;
                break;
            default:
                region = Region.none;
                break;
        }
        machineModel = Model.Mobile;
    }

    /// <summary>
    /// Reads every stored option into its field, with the current field value as the fallback, then
    /// applies and re-saves them. Order matters here. GetModelAndRegion runs before the
    /// showWireless fallback that checks machineModel. SetBTDefaults runs after bluetoothController
    /// is read. The locked mobile settings override values read earlier. SaveSettings at the end
    /// writes the adjusted values back.
    /// </summary>
    public virtual void LoadSettings()
    {
        // Clears the external request flag first so the LoadExternalPrefs poll does not trigger
        // another reload.
        SaveData.SetInt("external-prefs-update", 0);
        showKoreanSongs = Helpers.Int2Bool(SaveData.GetInt("options-showSongsKorea", Helpers.Bool2Int(showKoreanSongs)));

        regionOnlyAttract = Helpers.Int2Bool(SaveData.GetInt("options-regionOnlyAttract", Helpers.Bool2Int(regionOnlyAttract))); //defaults true
        showVideos = false;
        playerSortType = defaultSortType;
        GetModelAndRegion();

        // Free play survives a reload only while a player is logged in.
        if(!HelperMethods.Decrypt(playerLogin))
            freePlay = false;

        use3dWheel = Helpers.Int2Bool(SaveData.GetInt("options-quality-use3dWheel", Helpers.Bool2Int(use3dWheel)));
        use2dNotes = Helpers.Int2Bool(SaveData.GetInt("options-quality-use2dNotes", Helpers.Bool2Int(use2dNotes)));
        spinningNotes = Helpers.Int2Bool(SaveData.GetInt("options-quality-spinningNotes", Helpers.Bool2Int(spinningNotes)));
        notePhysics = Helpers.Int2Bool(SaveData.GetInt("options-quality-notePhysics", Helpers.Bool2Int(notePhysics)));
        colorExplosions = Helpers.Int2Bool(SaveData.GetInt("options-quality-colorExplosions", Helpers.Bool2Int(colorExplosions)));
        lowQuality = Helpers.Int2Bool(SaveData.GetInt("options-quality-lowQuality", Helpers.Bool2Int(lowQuality)));
        // lodMin is held to 0..3 and maxNotesOnScreen to 0..2, so a stored 7 loads as 3 and 2
        // respectively.
        lodMin = Mathf.Clamp(SaveData.GetInt("options-quality-lodMin", lodMin), 0, 3);
        maxNotesOnScreen = (NotesOnScreenLevel)Mathf.Clamp(SaveData.GetInt("options-quality-maxNotesOnScreen", (int)maxNotesOnScreen), 0, 2);

        autoOffset = true;
        autoOffset = Helpers.Int2Bool(SaveData.GetInt("options-devicesettings-autoOffset", Helpers.Bool2Int(autoOffset)));
        // The stored percent is clamped to 0..100 before the division: a stored 75 gives 0.75 and
        // a stored 150 gives 1.
        laneFlashAlpha = Mathf.Clamp((float)SaveData.GetInt("options-devicesettings-laneFlashAlpha", (int)laneFlashAlpha), 0, 100) / 100;
        multiOnlineEnabled = Helpers.Int2Bool(SaveData.GetInt("options-devicesettings-multiOnlineEnabled", Helpers.Bool2Int(multiOnlineEnabled)));
        noTwoHitsFast = Helpers.Int2Bool(SaveData.GetInt("options-devicesettings-noTwoHitsFast", Helpers.Bool2Int(noTwoHitsFast)));
        noThreeHits = Helpers.Int2Bool(SaveData.GetInt("options-devicesettings-noThreeHits", Helpers.Bool2Int(noThreeHits)));
        noTwoHits = Helpers.Int2Bool(SaveData.GetInt("options-devicesettings-noTwoHits", Helpers.Bool2Int(noTwoHits)));
        miniMode = Helpers.Int2Bool(SaveData.GetInt("options-devicesettings-miniMode", Helpers.Bool2Int(miniMode)));
        centerNotes = Helpers.Int2Bool(SaveData.GetInt("options-devicesettings-centerNotes", Helpers.Bool2Int(centerNotes)));
        stereoAudio = Helpers.Int2Bool(SaveData.GetInt("options-devicesettings-stereoAudio", Helpers.Bool2Int(stereoAudio)));
        onScreenController = Helpers.Int2Bool(SaveData.GetInt("options-devicesettings-osc", Helpers.Bool2Int(onScreenController)));
        bluetoothController = Helpers.Int2Bool(SaveData.GetInt("options-devicesettings-bluetoothController", Helpers.Bool2Int(bluetoothController)));
        // Needs bluetoothController already read. Fills bluetoothKeys and bluetoothSettings from
        // the stored comma list.
        SetBTDefaults();

        // The note color index is clamped to the colors Assets offers before SetSkin applies it,
        // so an out-of-range stored index falls back to the last color.
        int testnoteskin = Mathf.Clamp(SaveData.GetInt("options-devicesettings-color", 0), 0, Assets.instance.noteColorsMax - 1);
        Assets.instance.noteColorsSelection = testnoteskin;
        Assets.instance.SetSkin();

        // Speed is stored in quarter steps: a stored 6 gives playerNoteSpeed 1.5, and SongOptions
        // takes the same multiplier.
        float testspeed = Mathf.Clamp(SaveData.GetInt("options-devicesettings-speed", (int)defaultNoteSpeed), -maxNoteSpeed * 4, maxNoteSpeed * 4);
        playerNoteSpeed = testspeed / 4;
        SongOptions.instance.speedNewMultiplier = playerNoteSpeed;

        // The lane count is held to 3..Notefield.notePanels. Exactly 3 turns triple mode on, and
        // any larger count turns it off.
        int testlane = Mathf.Clamp(SaveData.GetInt("options-devicesettings-lanes", Notefield.notePanels), 3, Notefield.notePanels);
        switch(testlane)
        {
            case 3:
                SetMod(mod.triple, true);
                break;
            default:
                SetMod(mod.triple, false);
                break;
        }

        // Offsets are fixed-point ints of seconds times 10000, so a stored 834 becomes 0.0834. The
        // fallbacks convert the current field the same way.
        videoOffset = UnityScript.Lang.UnityBuiltins.parseFloat(SaveData.GetInt("options-main-offsetvideoint", (int)(videoOffset * 10000))) / 10000;
        inputOffset = UnityScript.Lang.UnityBuiltins.parseFloat(SaveData.GetInt("options-main-offsetinputint", (int)(inputOffset * 10000))) / 10000;
        // A value under the older options-main-offsetaudioint key replaces inputOffset, and the
        // key is then deleted, so later loads keep the newer value.
        if(SaveData.HasKey("options-main-offsetaudioint"))
        {
            inputOffset = UnityScript.Lang.UnityBuiltins.parseFloat(SaveData.GetInt("options-main-offsetaudioint")) / 10000;
            SaveData.DeleteKey("options-main-offsetaudioint");     //make sure this only triggers once so that it doesn't overwrite
        }
        audioOffset = UnityScript.Lang.UnityBuiltins.parseFloat(SaveData.GetInt("options-main-offsetmusicint", (int)(audioOffset * 10000))) / 10000;
        playMenuMusic = Helpers.Int2Bool(SaveData.GetInt("options-audio-menumusic", Helpers.Bool2Int(playMenuMusic)));
        playAttract = Helpers.Int2Bool(SaveData.GetInt("options-audio-attract", Helpers.Bool2Int(playAttract)));
        volumeAttract = UnityScript.Lang.UnityBuiltins.parseFloat(SaveData.GetInt("options-audio-volume-attractint", (int)(volumeAttract * 10000))) / 10000;
        volume = UnityScript.Lang.UnityBuiltins.parseFloat(SaveData.GetInt("options-audio-volumeint", (int)(volume * 10000))) / 10000;
        volumeAttract = 1f;
        volume = 1f;
        AudioListener.volume = volume;

        coinsPerCredit = SaveData.GetInt("options-coins-coinspercredit", coinsPerCredit);
        creditsPerCoin = SaveData.GetInt("options-coins-creditspercoin", creditsPerCoin);
        creditMax = SaveData.GetInt("options-coins-creditMax", creditMax);
        // One-time migration. A stored credit minimum multiplies both ratios, and then its key is
        // removed: with coinsPerCredit 2 and a minimum of 3, coinsPerCredit becomes 6.
        if(SaveData.HasKey("options-coin-creditMinimum"))
        {
            float tempCreditMinimum = SaveData.GetInt("options-coin-creditMinimum", 1);
            coinsPerCredit = (int)(coinsPerCredit * tempCreditMinimum);
            creditsPerCoin = (int)(creditsPerCoin * tempCreditMinimum);
            SaveData.DeleteKey("options-coin-creditMinimum");
        }
        // Both ratios are raised to at least 1 so each conversion step in EnterCoin uses a
        // positive amount.
        if(creditsPerCoin < 1)
            creditsPerCoin = 1;
        if(coinsPerCredit < 1)
            coinsPerCredit = 1;
        coinsPerCredit = 1;
        InGameCredits.CreditDefault = SaveData.GetInt("options-coins-creditspergame", InGameCredits.CreditDefault);
        InGameCredits.PremiumCreditDefault = SaveData.GetInt("options-coins-creditspremiumpergame", InGameCredits.PremiumCreditDefault);
        valuePerCoin = UnityScript.Lang.UnityBuiltins.parseFloat(SaveData.GetInt("options-coins-valuepercoinint", (int)(valuePerCoin * 10000))) / 10000;
        coinName = SaveData.GetInt("options-coin-coinName", coinName);

        // showWireless defaults to off only for Model.Andamiro. Here machineModel is Model.Mobile,
        // because GetModelAndRegion ran above.
        showWireless = Helpers.Int2Bool(SaveData.GetInt("options-network-showWireless", machineModel == Model.Andamiro ? 0 : 1));
        int tempNetworkMode = 1;
        tempNetworkMode = SaveData.GetInt("options-network-mode", 1);
        // A stored network mode of 1 means wired, 2 means wireless and anything else means
        // offline. SaveSettings writes the same codes.
        switch(tempNetworkMode)
        {
            case 1:
                networkMode = NetworkMode.wired;
                break;
            case 2:
                networkMode = NetworkMode.wireless;
                break;
            default:
                networkMode = NetworkMode.offline;
                break;
        }
        networkMode = NetworkMode.wired;
        networkSSID = SaveData.GetString("options-network-SSID", networkSSID);
        networkMAC = SaveData.GetString("options-network-MAC", networkMAC);
        networkPass = SaveData.GetString("options-network-pass", networkPass);

        lowerDifficultyOnDeath = Helpers.Int2Bool(SaveData.GetInt("options-game-lowerdifficulty", Helpers.Bool2Int(lowerDifficultyOnDeath)));
        // lockdifficulty and the two *easy keys hold the negation of their fields. SaveSettings
        // writes !lowerDifficultyForExperts, and the negation here turns it back, so a round trip
        // keeps the field unchanged.
        lowerDifficultyForExperts = !Helpers.Int2Bool(SaveData.GetInt("options-game-lockdifficulty", Helpers.Bool2Int(!lowerDifficultyForExperts)));
        changeNoteskins = Helpers.Int2Bool(SaveData.GetInt("options-game-noteskins", Helpers.Bool2Int(changeNoteskins)));
        noSkinChangeOnEasy = !Helpers.Int2Bool(SaveData.GetInt("options-game-noteskineasy", Helpers.Bool2Int(!noSkinChangeOnEasy)));
        changeSpeeds = Helpers.Int2Bool(SaveData.GetInt("options-game-changespeeds", Helpers.Bool2Int(changeSpeeds)));
        noSpeedChangeOnEasy = !Helpers.Int2Bool(SaveData.GetInt("options-game-changespeedseasy", Helpers.Bool2Int(!noSpeedChangeOnEasy)));
        holdBackToQuit = Helpers.Int2Bool(SaveData.GetInt("options-game-quit", Helpers.Bool2Int(holdBackToQuit)));
        timeToFreeCancel = (SaveData.GetInt("options-game-graceperiodint", (int)(timeToFreeCancel * 10000)) / 10000);
        quitAfterAbandonedFor = UnityScript.Lang.UnityBuiltins.parseFloat(SaveData.GetInt("options-game-abandonperiodint", (int)(quitAfterAbandonedFor * 10000))) / 10000;
        gracesPerCredit = SaveData.GetInt("options-game-gracespercredit", gracesPerCredit);
        creditExtra = SaveData.GetInt("options-coin-creditExtra", creditExtra);
        // A negative bonus threshold is treated as no bonus.
        if(creditExtra < 0)
            creditExtra = 0;
        priceSummary = Helpers.Int2Bool(SaveData.GetInt("options-coin-priceSummary", Helpers.Bool2Int(priceSummary)));
        autoSpeedSetting = true;
        showHowToPlay = Helpers.Int2Bool(SaveData.GetInt("options-game-howtoplay", Helpers.Bool2Int(showHowToPlay)));
        showMascots = Helpers.Int2Bool(SaveData.GetInt("options-game-showmascots", Helpers.Bool2Int(showMascots)));
        unlockAllSongs = Helpers.Int2Bool(SaveData.GetInt("options-game-unlockallsongs", Helpers.Bool2Int(unlockAllSongs)));
        if(disableControlsUntilPaid)
            disableControlsUntilPaid = false;
        enableAttractSonglist = Helpers.Int2Bool(SaveData.GetInt("options-game-enableAttractSonglist", Helpers.Bool2Int(enableAttractSonglist)));

        multiEnabled = Helpers.Int2Bool(SaveData.GetInt("options-multi-enabled", Helpers.Bool2Int(multiEnabled)));
        multiOnlineEnabled = Helpers.Int2Bool(SaveData.GetInt("options-multi-onlineenabled", Helpers.Bool2Int(multiOnlineEnabled)));

        redemptionEnabled = Helpers.Int2Bool(SaveData.GetInt("options-coin-redemption-enabled", Helpers.Bool2Int(redemptionEnabled)));
        redemptionInHardMode = Helpers.Int2Bool(SaveData.GetInt("options-coin-redemption-hard", Helpers.Bool2Int(redemptionInHardMode)));
        redemptionWinnerTakesAll = Helpers.Int2Bool(SaveData.GetInt("options-coin-redemption-winnertakesall", Helpers.Bool2Int(redemptionWinnerTakesAll)));
        redemptionRoulette = Helpers.Int2Bool(SaveData.GetInt("options-coin-redemption-roulette", Helpers.Bool2Int(redemptionRoulette)));
        redemptionSpins = SaveData.GetInt("options-coin-redemption-spins", redemptionSpins);
        redemptionTickets = SaveData.GetInt("options-coin-redemption-tickets", redemptionTickets);
        redemptionMult = UnityScript.Lang.UnityBuiltins.parseFloat(SaveData.GetInt("options-coin-redemption-multint", (int)(redemptionMult * 10000))) / 10000;
        redemptionJackpot = UnityScript.Lang.UnityBuiltins.parseFloat(SaveData.GetInt("options-coin-redemption-jackpotint", (int)(redemptionJackpot * 10000))) / 10000;
        redemptionSkillLow = SaveData.GetInt("options-coin-redemption-skilllow", redemptionSkillLow);
        redemptionSkillHigh = SaveData.GetInt("options-coin-redemption-skillhigh", redemptionSkillHigh);

        bufferLength = 1024;
        numBuffers = 4;

        // Refreshes the coin panel and counters, then applies the settings fixed on mobile, which
        // override some of the values read above.
        UpdateCoinMenu();
        UpdateCounters();
        LoadMobileLockedSettings();

        // On the first run, the temp-initialsetup flag is written and saved, then device-specific
        // mobile defaults and the default player options replace what was loaded. Later runs skip
        // this block.
        if(Helpers.Int2Bool(SaveData.GetInt("temp-initialsetup", 0)) == false)
        {
            SaveData.SetInt("temp-initialsetup", 1);
            SaveData.Save();

            LoadMobileDefaults();
            LoadDefaultUserOptions();
        }
        // Applies the loaded quality, coin-slot state and mod reset. SaveSettings then writes
        // every clamped or overridden value back so that SaveData matches the fields.
        ChangeQualityShaders();
        instance.CheckCoinDisable();
        StartCoroutine(ClearMods());
        SaveSettings();
    }

    /// <summary>
    /// Builds bluetoothKeys and bluetoothSettings for each button in
    /// InputOptions.instance.neonButtons. The stored comma list is used only when it has exactly
    /// one entry per button; otherwise every slot comes from the built-in list of 16 entries. An
    /// entry that HelperMethods.ParseKey recognizes is kept as a key plus its name. An unrecognized
    /// entry keeps its raw text, except "0", which leaves the slot's earlier text as it was.
    /// </summary>
    public virtual void SetBTDefaults()
    {
        string[] input = null;

        string btdefaults = ""+122+","+115+","+120+","+100+","+99+","+49+","+273+","+274+","+92+","+13+","+50+",0,0,0,0,0";
        string[] temporaryBTSettings = Helpers.SplitString(",", btdefaults, BreakOptions.NoLinesOrSpaces);
        input = Helpers.SplitString(",", SaveData.GetString("options-devicesettings-bluetoothSettings", btdefaults), BreakOptions.NoLinesOrSpaces);
        if(input.Length != InputOptions.instance.neonButtons.Length)
            input = new string[0];

        int i;
        for(i = 0; i < InputOptions.instance.neonButtons.Length; i++)
        {
            // input is either full length or empty, so each slot takes either the stored entry or
            // the default entry at the same index.
            string temptemporaryBTSettings = (i >= input.Length ? temporaryBTSettings[i] : input[i]);
            bluetoothKeys[i] = HelperMethods.ParseKey(temptemporaryBTSettings);
            if(bluetoothKeys[i] == KeyCode.None)
            {
                if(temptemporaryBTSettings != "0")
                    bluetoothSettings[i] = temptemporaryBTSettings;
            }
            else
                bluetoothSettings[i] = "" + bluetoothKeys[i];
        }
    }

    /// <summary>
    /// Shows both splash images at full alpha. For the next two seconds of PreciseTime.fixedTime it
    /// moves the logo shadow left every frame. Each loop checks hidingLogo first, so
    /// HideCompanyLogo can take over at any frame.
    /// </summary>
    public virtual IEnumerator ShowCompanyLogo()
    {
        logoSplash[0].gameObject.SetActive(true);
        logoSplash[1].gameObject.SetActive(true);

        logoSplash[0].color = new Color(logoSplash[0].color.r, logoSplash[0].color.g, logoSplash[0].color.b, 1f);
        logoSplash[1].color = new Color(logoSplash[1].color.r, logoSplash[1].color.g, logoSplash[1].color.b, 1f);

        while(logoSplash[1].color.a < 1f)
        {
            if(hidingLogo)
                yield break;
            logoSplash[1].color = new Color(logoSplash[1].color.r, logoSplash[1].color.g, logoSplash[1].color.b, (float)(logoSplash[1].color.a + (5f * PreciseTime.fixedDeltaTime)));
            yield return null;
        }

        double startTime = PreciseTime.fixedTime;

        while(PreciseTime.fixedTime - startTime < 2f)
        {
            if(hidingLogo)
                yield break;
            // Each frame subtracts 40 times fixedDeltaTime / 2 from the shadow's x offset. With a
            // fixedDeltaTime of 0.02, that is 0.4 units per frame.
            logoShadow.effectDistance = new Vector2((float)(logoShadow.effectDistance.x - (40 * (PreciseTime.fixedDeltaTime / 2f))), logoShadow.effectDistance.y);
            yield return null;
        }
        yield break;
    }

    /// <summary>
    /// Fades both splash images together, taking fixedDeltaTime off their alpha each frame, and
    /// then deactivates them. From alpha 1 with a fixedDeltaTime of 0.02 the fade takes 50 frames.
    /// hidingLogo is raised first so ShowCompanyLogo stops changing the images.
    /// </summary>
    public virtual IEnumerator HideCompanyLogo()
    {
        if(hidingLogo)
            yield break;
        hidingLogo = true;
        while(logoSplash[0].color.a > 0)
        {

            logoSplash[0].color = new Color(logoSplash[0].color.r, logoSplash[0].color.g, logoSplash[0].color.b, (float)(logoSplash[0].color.a - (1f * (PreciseTime.fixedDeltaTime / 1f))));
            logoSplash[1].color = new Color(logoSplash[1].color.r, logoSplash[1].color.g, logoSplash[1].color.b, (float)(logoSplash[1].color.a - (1f * (PreciseTime.fixedDeltaTime / 1f))));
            yield return null;
        }
        logoSplash[0].gameObject.SetActive(false);
        logoSplash[1].gameObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// Hides the splash at once. Alpha and hidingLogo are left as they are.
    /// </summary>
    public virtual void HideCompanyLogoImmediate()
    {
        logoSplash[0].gameObject.SetActive(false);
        logoSplash[1].gameObject.SetActive(false);
    }

    /// <summary>
    /// Records the new state and resets the mobile menu to match it; every login and register
    /// window and the error popup close on each change. Song select hides the cancel button and
    /// clears entry 8 of the touch and swipe button arrays, while other states hide settings and
    /// show cancel. Single game and calibration hide the coins and login tabs. The remaining states
    /// hide the pause button and show the coins tab when a player is logged in or a username is
    /// stored, and the login tab otherwise. Needs instance set.
    /// </summary>
    public static void ChangeState(state newState)
    {
        playerstate = newState;

        instance.mobileRegisterWindow.gameObject.SetActive(false);
        instance.mobileSpecialRegisterWindow.gameObject.SetActive(false);
        instance.mobileLoginWindow.gameObject.SetActive(false);
        instance.mobileLogoutWindow.gameObject.SetActive(false);

        instance.loginButtonText.gameObject.SetActive(true);
        instance.closeButtonText.gameObject.SetActive(false);

        instance.HideLoginErrorPopup();

        if(playerstate == state.songselect)
        {
            instance.mobileCancelButton.gameObject.SetActive(false);
            InputOptions.instance.neonTouchButtons[8] = 0;
            InputOptions.instance.neonSwipeButtons[8] = 0;
        }
        else
        {
            instance.mobileSettingsButton.gameObject.SetActive(false);
            instance.mobileCancelButton.gameObject.SetActive(true);
        }

        if(playerstate == state.singlegame || playerstate == state.calibration)
        {
            instance.mobileCoinsButton.gameObject.SetActive(false);
            instance.mobileLoginButton.gameObject.SetActive(false);
            UIMobilePurchaseWindow.HideWindow();
            UISongPackWindow.HideWindow();
        }
        else
        {
            UIMobilePurchaseWindow.HideWindow();
            UISongPackWindow.HideWindow();
            instance.mobilePauseButton.gameObject.SetActive(false);
            //determine whether to show the 'login' or 'coins' tab
            if(HelperMethods.Decrypt(playerLogin) || SaveData.HasKey("mobile-login-un"))
            {
                // A stored username is enough to show the coins tab, which covers the time before
                // AttemptAutomaticLogin finishes.
                instance.mobileCoinsButton.gameObject.SetActive(true);
                instance.mobileLoginButton.gameObject.SetActive(false);
                instance.mobileLoginButton.gameObject.SetActive(false);

                instance.mobileLoginWindow.gameObject.SetActive(false);

                instance.mobileRegisterWindow.gameObject.SetActive(false);
                instance.mobileSpecialRegisterWindow.gameObject.SetActive(false);
                instance.HideLoginErrorPopup();

                // The score text is set to the loading string only when the account panel first
                // appears, so a score already on display is not blanked by later state changes.
                if(!instance.mobileAccountInfo.gameObject.activeSelf)
                {
                    instance.playerGamescoreText.text = Lang.Str("loading_default");
                    instance.mobileAccountInfo.gameObject.SetActive(true);
                }
            }
            else
            {
                instance.mobileCoinsButton.gameObject.SetActive(false);
                instance.mobileLoginButton.gameObject.SetActive(true);
            }
        }
    }
    public static void ChangeScreen(screen newScreen)
    {
        playerscreen = newScreen;
    }

    public virtual void SaveAndWrite(string varName, int varValue)
    {
        SaveData.SetInt(varName, varValue);
    }

    public virtual void SaveAndWrite(string varName, bool varValue)
    {
        int tempVar = (varValue == false ? 0 : 1);
        SaveData.SetInt(varName, tempVar);
    }

    public virtual void SaveAndWrite(string varName, string varValue)
    {
        SaveData.SetString(varName, varValue);
    }

    /// <summary>
    /// Writes every option field to SaveData under the same keys LoadSettings reads. Floats are
    /// written as rounded ints times 10000, the note speed times 4 and laneFlashAlpha as a percent.
    /// The coin and credit counts follow, and a single SaveData.Save ends the method. It also
    /// removes the older region key and rebuilds region from regioncode.
    /// </summary>
    public virtual void SaveSettings()
    {
        //save static values
        SaveAndWrite("external-prefs-update", 0);
        //setup up region
        if(SaveData.HasKey("region"))
        {
            SaveData.DeleteKey("region");
        }
        // Writes regioncode back with its own value, which creates the key as 0 when it is absent.
        int tempregioncode = SaveData.GetInt("regioncode", 0);
        region = (Region)tempregioncode;
        SaveAndWrite("regioncode", tempregioncode);
        SaveData.SetInt("options-main-model", (int)machineModel);
        SaveAndWrite("options-showSongsKorea", showKoreanSongs);
        SaveAndWrite("options-regionOnlyAttract", regionOnlyAttract);

        SaveAndWrite("options-quality-use3dWheel", use3dWheel);
        SaveAndWrite("options-quality-use2dNotes", use2dNotes);
        SaveAndWrite("options-quality-spinningNotes", spinningNotes);
        SaveAndWrite("options-quality-notePhysics", notePhysics);
        SaveAndWrite("options-quality-colorExplosions", colorExplosions);
        SaveAndWrite("options-quality-lowQuality", lowQuality);
        SaveAndWrite("options-quality-lodMin", lodMin);
        SaveAndWrite("options-quality-maxNotesOnScreen", (int)maxNotesOnScreen);

        SaveAndWrite("options-devicesettings-autoOffset", autoOffset);
        // 0.75 is written as 75, and LoadSettings divides by 100.
        SaveAndWrite("options-devicesettings-laneFlashAlpha", (int)(laneFlashAlpha * 100));
        SaveAndWrite("options-devicesettings-multiOnlineEnabled", multiOnlineEnabled);
        SaveAndWrite("options-devicesettings-noTwoHitsFast", noTwoHitsFast);
        SaveAndWrite("options-devicesettings-noThreeHits", noThreeHits);
        SaveAndWrite("options-devicesettings-noTwoHits", noTwoHits);
        SaveAndWrite("options-devicesettings-miniMode", miniMode);
        SaveAndWrite("options-devicesettings-centerNotes", centerNotes);
        SaveAndWrite("options-devicesettings-stereoAudio", stereoAudio);
        SaveAndWrite("options-devicesettings-osc", onScreenController);
        SaveAndWrite("options-devicesettings-bluetoothController", bluetoothController);
        SaveAndWrite("options-devicesettings-color", Assets.instance.noteColorsSelection);
        // The speed is written in quarter steps and truncated: 1.3 becomes 5, which loads back as
        // 1.25.
        SaveAndWrite("options-devicesettings-speed", (int)(playerNoteSpeed * 4));
        // Lane count from the mods: 3 for triple, 4 for quad and 5 for neither.
        if(tripleMode)
            SaveAndWrite("options-devicesettings-lanes", 3);
        else if(quadMode)
            SaveAndWrite("options-devicesettings-lanes", 4);
        else
            SaveAndWrite("options-devicesettings-lanes", 5);

        // btString is reused across saves, so it is emptied before each build.
        if(btString == null)
            btString = new StringBuilder();
        else
            btString.Length = 0;

        // Each slot becomes its raw text when no key was parsed, and otherwise the KeyCode's int
        // value, with commas between slots. A null slot leaves an empty field, so a list of n
        // slots always gives n - 1 commas.
        for(int sbindex = 0; sbindex < bluetoothSettings.Length; sbindex++)
        {
            if(bluetoothSettings[sbindex] != null)
            {
                if(bluetoothKeys[sbindex] == KeyCode.None)
                    btString.Append(bluetoothSettings[sbindex].ToString());
                else
                    btString.Append((int)bluetoothKeys[sbindex]);
            }
            if(sbindex != bluetoothSettings.Length - 1)
                btString.Append(",");
        }
        SaveAndWrite("options-devicesettings-bluetoothSettings", btString.ToString());
        // The current language is saved as its enum int.
        int languageCode = (int)Lang.GetCurrentLanguage();
        SaveAndWrite("options-main-language", languageCode);
        SaveAndWrite("options-main-freeplay", freePlay);
        // Offsets are rounded rather than truncated: -0.05649 is written as -565.
        SaveAndWrite("options-main-offsetvideoint", Mathf.RoundToInt(videoOffset * 10000));
        SaveAndWrite("options-main-offsetinputint", Mathf.RoundToInt(inputOffset * 10000));
        SaveAndWrite("options-main-offsetmusicint", Mathf.RoundToInt(audioOffset * 10000));
        SaveAndWrite("options-audio-menumusic", playMenuMusic);
        SaveAndWrite("options-audio-attract", playAttract);
        SaveAndWrite("options-audio-volume-attractint", Mathf.RoundToInt(volumeAttract * 10000));
        SaveAndWrite("options-audio-volumeint", Mathf.RoundToInt(volume * 10000));
        volumeAttract = 1f;
        volume = 1f;
        AudioListener.volume = volume;
        SaveAndWrite("options-coins-coinspercredit", coinsPerCredit);
        SaveAndWrite("options-coins-creditspercoin", creditsPerCoin);
        SaveAndWrite("options-coins-creditspergame", InGameCredits.CreditDefault);
        SaveAndWrite("options-coins-creditspremiumpergame", InGameCredits.PremiumCreditDefault);
        SaveAndWrite("options-coins-valuepercoinint", Mathf.RoundToInt(valuePerCoin * 10000));
        SaveAndWrite("options-coin-creditExtra", creditExtra);
        SaveAndWrite("options-coin-coinName", coinName);
        SaveAndWrite("options-coin-priceSummary", priceSummary);
        SaveAndWrite("options-coins-creditMax", creditMax);
        // Network mode code: 1 for wired, 2 for wireless and 0 for anything else, matching
        // LoadSettings.
        int tempNetworkMode = 0;
        if(networkMode == NetworkMode.wired)
            tempNetworkMode = 1;
        else if(networkMode == NetworkMode.wireless)
            tempNetworkMode = 2;
        SaveAndWrite("options-network-showWireless", showWireless);
        SaveAndWrite("options-network-mode", tempNetworkMode);
        SaveAndWrite("options-network-SSID", networkSSID);
        SaveAndWrite("options-network-MAC", networkMAC);
        SaveAndWrite("options-network-pass", networkPass);
        SaveAndWrite("options-game-lowerdifficulty", lowerDifficultyOnDeath);
        // Inverted keys, matching the negation in LoadSettings.
        SaveAndWrite("options-game-lockdifficulty", !lowerDifficultyForExperts);
        SaveAndWrite("options-game-noteskins", changeNoteskins);
        SaveAndWrite("options-game-noteskineasy", !noSkinChangeOnEasy);
        SaveAndWrite("options-game-changespeeds", changeSpeeds);
        SaveAndWrite("options-game-changespeedseasy", !noSpeedChangeOnEasy);
        SaveAndWrite("options-game-quit", holdBackToQuit);
        SaveAndWrite("options-game-graceperiodint", Mathf.RoundToInt(timeToFreeCancel * 10000));
        SaveAndWrite("options-game-abandonperiodint", Mathf.RoundToInt(quitAfterAbandonedFor * 10000));
        SaveAndWrite("options-game-gracespercredit", gracesPerCredit);
        SaveAndWrite("options-game-howtoplay", showHowToPlay);
        SaveAndWrite("options-game-timerSelect", (int)timerSelect);
        SaveAndWrite("options-game-timerEvaluation", (int)timerEvaluation);
        SaveAndWrite("options-game-disableControlsUntilPaid", disableControlsUntilPaid);
        SaveAndWrite("options-game-enableAttractSonglist", enableAttractSonglist);
        SaveAndWrite("options-game-showmascots", showMascots);
        SaveAndWrite("options-game-unlockallsongs", unlockAllSongs);
        SaveAndWrite("options-multi-enabled", multiEnabled);
        SaveAndWrite("options-multi-onlineenabled", multiOnlineEnabled);
        SaveAndWrite("options-coin-redemption-enabled", redemptionEnabled);
        SaveAndWrite("options-coin-redemption-hard", redemptionInHardMode);
        SaveAndWrite("options-coin-redemption-winnertakesall", redemptionWinnerTakesAll);
        SaveAndWrite("options-coin-redemption-roulette", redemptionRoulette);
        SaveAndWrite("options-coin-redemption-spins", redemptionSpins);
        SaveAndWrite("options-coin-redemption-tickets", redemptionTickets);
        SaveAndWrite("options-coin-redemption-multint", Mathf.RoundToInt(redemptionMult * 10000));
        SaveAndWrite("options-coin-redemption-jackpotint", Mathf.RoundToInt(redemptionJackpot * 10000));
        SaveAndWrite("options-coin-redemption-skilllow", redemptionSkillLow);
        SaveAndWrite("options-coin-redemption-skillhigh", redemptionSkillHigh);

        //save dynamic values
        SaveData.SetInt("temp-coins", coins);
        // The current coin and credit counts go under temp-coins and temp-credits, the same keys
        // EnterCoin updates.
        SaveData.SetInt("temp-credits", InGameCredits.ArcadeCredits);
        // GetMachineID also calls SaveData.Save; the final Save below flushes everything written
        // in this method.
        GetMachineID();

        SaveData.Save();
    }
    /// <summary>
    /// Resets the operator options to arcade defaults. The korea region gets its own offsets, no
    /// hold-to-quit and no abandon timeout. The method then saves and runs LoadPrefs(0), which
    /// applies only the prefs-defaults file over these values and reloads the fields through
    /// LoadSettings.
    /// </summary>
    public virtual void LoadArcadeDefaults()
    {
        if(region == Region.korea)
        {
            videoOffset = 0.0834f;
            inputOffset = -0.0635f;
            holdBackToQuit = false;
            quitAfterAbandonedFor = 0;
        }
        else
        {
            videoOffset = 0.016666668f;
            inputOffset = -0.056f;
            holdBackToQuit = true;
            quitAfterAbandonedFor = 30;
        }
        Lang.GetCurrentLanguage();
        freePlay = false;
        audioOffset = 0;
        spinningNotes = true;
        notePhysics = true;
        colorExplosions = true;
        lowQuality = false;
        playMenuMusic = true;
        playAttract = true;
        showMascots = true;
        unlockAllSongs = false;
        volumeAttract = 0.5f;
        volume = 0.2f;
        coinsPerCredit = 2;
        valuePerCoin = .25f;
        creditMax = 0;
        lowerDifficultyOnDeath = true;
        autoOffset = false;
        lodMin = 0;
        creditsPerCoin = 1;
        InGameCredits.CreditDefault = 1;
        InGameCredits.PremiumCreditDefault = 2;
        creditExtra = 0;
        coinName = 0;
        priceSummary = true;
        lowerDifficultyForExperts = false;
        changeNoteskins = true;
        noSkinChangeOnEasy = false;
        changeSpeeds = true;
        noSpeedChangeOnEasy = false;
        timeToFreeCancel = 15;
        gracesPerCredit = 1;
        autoSpeedSetting = true;
        showHowToPlay = true;
        disableControlsUntilPaid = false;
        timerSelect = 0;
        timerEvaluation = 0;
        enableAttractSonglist = true;
        multiOnlineEnabled = true;
        redemptionEnabled = false;
        redemptionInHardMode = true;
        redemptionWinnerTakesAll = false;
        redemptionRoulette = true;
        redemptionSpins = 3;
        redemptionTickets = 10;
        redemptionMult = 5;
        redemptionJackpot = 1000;
        redemptionSkillLow = 5;
        redemptionSkillHigh = 25;

        // Coins and credits are cleared only when neonButtons entries 1 and 3 are both nonzero.
        if(InputOptions.instance.neonButtons[1] != 0 && InputOptions.instance.neonButtons[3] != 0)
        {
            InGameCredits.ArcadeCredits = 0;
            coins = 0;
        }
        GetMachineID();
        UpdateCoinMenu();
        UpdateCounters();
        SaveSettings();
        LoadPrefs(0);
    }

    /// <summary>
    /// Runs all three prefs passes, but only when an update pack's prefs.txt is present.
    /// </summary>
    public virtual void LoadPrefsUpdates()
    {
        if(File.Exists("prefs.txt"))
            LoadPrefs(2);
    }

    //this method basically tries to set the user's stored settings to the default, then installed and finally any settings provided by the update pack
    public virtual void LoadPrefs(int endAtPass)
    {
        //if either the default or the update prefs exist, this means the game has been updated at some time. continue to run the prefs.
        if(File.Exists("prefs.txt") || File.Exists("prefs-installed.txt") || File.Exists("prefs-defaults.txt"))
        {
            string[] words = null;
            string[] lines = null;
            // Pass 0 reads prefs-defaults.txt, pass 1 prefs-installed.txt and pass 2 prefs.txt,
            // each only when the file exists and the pass does not go beyond endAtPass. A missing
            // or excluded file advances prefsPass within the same iteration, so the next file is
            // tried at once, and an unusable pass 2 ends the loop. Later passes overwrite keys set
            // by earlier ones. With endAtPass 0, only the defaults file is read.
            for(int prefsPass = 0; prefsPass < 3; prefsPass++)
            {
                //on the first pass, we want the defaults file. then, if there are installed preferences, try to load the preferences from the installed file.
                //if there are no installed preferences, either it's the first startup, or the player is exiting the startup screen, so replace the base defaults one more time to use the operator custom settings.
                if(prefsPass == 0)
                {
                    if(File.Exists("prefs-defaults.txt") && prefsPass <= endAtPass)
                        lines = FileHandler.ReadFile("prefs-defaults.txt", "");
                    else
                        prefsPass++;
                }
                if(prefsPass == 1)
                {
                    if(File.Exists("prefs-installed.txt") && prefsPass <= endAtPass)
                        lines = FileHandler.ReadFile("prefs-installed.txt", "");
                    else
                        prefsPass++;
                }
                if(prefsPass == 2)
                {
                    if(File.Exists("prefs.txt") && prefsPass <= endAtPass)
                        lines = FileHandler.ReadFile("prefs.txt", "");
                    else
                    {
                        break;
                    }
                }
                // Each line must be key,value,type with a type of int, float or string. Lines of
                // any other length are logged and skipped, an unknown type is ignored, and an
                // unparseable number is stored as 0, since TryParse sets its output to 0 on
                // failure.
                if(lines != null)
                {
                    for(int i = 0; i < lines.Length; i++)
                    {
                        words = Helpers.SplitString(",", lines[i], BreakOptions.NoLines);
                        if(words == null)
                            Debug.Log("GlobalVars | CheckUpdate | Prefs line #" + i + " is null)");
                        else if(words.Length != 3)
                            Debug.Log("GlobalVars | CheckUpdate | Prefs line #" + i + " is not the correct length (" + words.Length + " is not 3)");
                        else
                        {
                            // Unknown keys are logged but still added.
                            if(!SaveData.HasKey(words[0]))
                                Debug.Log("GlobalVars | CheckUpdate | Prefs line #" + i + " does not exist (" + words[0] + " is not a key, ADDING KEY)");
                            if(words[2] == "int")
                            {
                                int varInt = 0;
                                int.TryParse(words[1], out varInt);
                                SaveData.SetInt(words[0], varInt);
                            }
                            else if(words[2] == "float")
                            {
                                float varFloat = 0;
                                float.TryParse(words[1], out varFloat);
                                SaveData.SetFloat(words[0], varFloat);
                            }
                            else if(words[2] == "string")
                                SaveData.SetString(words[0], words[1]);
                        }
                    }
                }
            }
            // After the passes, the values are flushed and loaded into the fields. prefs.txt is
            // then deleted so an update pack is applied only once.
            SaveData.Save();
            LoadSettings();

            if(File.Exists("prefs.txt"))
                File.Delete("prefs.txt");
        }
    }

    /// <summary>
    /// Called by IncreaseTimeInactive once the machine is idle; does nothing while installingUpdate
    /// is set.
    /// </summary>
    public virtual void CheckUpdate()
    {
        if(installingUpdate)
            return;
        // An update pack's prefs.txt is applied here (LoadPrefs logs its lines as CheckUpdate's).
        LoadPrefsUpdates();
    }

    /// <summary>
    /// Localizes coinNameText[coinName] and forces its case, so coinName must be a valid index into
    /// coinNameText.
    /// </summary>
    public virtual string GetCoinName(bool caps)
    {
        return (caps ? Lang.Str(coinNameText[coinName]).ToUpper() : Lang.Str(coinNameText[coinName]).ToLower());
    }

    public static void DebugPlayerData()
    {
        Debug.Log("playerID: " + playerID);
        Debug.Log("playerUser: " + playerUser);
        Debug.Log("playerName: " + playerName);
        Debug.Log("venueID: " + venueID);
        Debug.Log("venueUser: " + venueUser);
        Debug.Log("venueName: " + venueName);
        Debug.Log("venuePlayer: " + venuePlayer);
        Debug.Log("player's best score: " + playerBestScore);
        Debug.Log("player's best percent: " + playerBestPercent);
        Debug.Log("player's song count: " + playerSongCount);
        Debug.Log("player's gamescore: " + playerGameScore);
        Debug.Log("player has pro score: " + playerHasProScore);
    }

    /// <summary>
    /// Polls the ticket dispenser through Redemption.ue_Tickets(0) and shows redemptionError with a
    /// reason when an error is found. While an error stands, or while the count is positive, it
    /// reschedules itself every 0.25 s. alertRedemption mirrors the result for CheckAlerts. Returns
    /// whether an error is shown, and returns false at once when redemption is disabled.
    /// </summary>
    public virtual bool CheckRedemptionError()
    {
        if(!redemptionEnabled)
            return false;
        bool hasRedemptionErrors = false;
        int ticketCheck = Redemption.ue_Tickets(0);
        // The error text is built up front as if there were an error; only the final else clears
        // hasRedemptionErrors.
        hasRedemptionErrors = true;
        redemptionError.text = "Ticket error. Please call attendant.";
        // Reasons are checked in order: the two fixed return codes named in the messages, then a
        // negative count, then a positive count that has stayed the same for 5 seconds or more of
        // unscaled time.
        if(ticketCheck == 65535)
            redemptionError.text = redemptionError.text + "\nRedemption board is not connected.";
        else if(ticketCheck == 10757)
            redemptionError.text = redemptionError.text + "\nUSB cable is not connected.";
        else if(ticketCheck < 0)
            redemptionError.text = redemptionError.text + "\nDispenser empty or malfunctioning.";
        else if(ticketCheck > 0 && ticketCheck == lastTicketCount && PreciseTime.unscaledTime - lastTicketChange >= 5)
            redemptionError.text = redemptionError.text + "\nDispenser empty or malfunctioning.";
        else
        {
            // A zero count refreshes lastTicketChange on every call, so the stall timer runs only
            // while the count is positive and unchanged. For example, a count that reads 7 and
            // still reads 7 five seconds after its last change is reported as an empty or faulty
            // dispenser.
            if(ticketCheck != lastTicketCount || ticketCheck == 0)
                lastTicketChange = PreciseTime.unscaledTime;
            lastTicketCount = ticketCheck;
            hasRedemptionErrors = false;
        }
        redemptionError.text = redemptionError.text + "\nTickets due: " + redemptionPrizeDue;
        if(hasRedemptionErrors)
        {
            CancelInvoke("CheckRedemptionError");
            Invoke("CheckRedemptionError", 0.25f);
            redemptionError.gameObject.SetActive(true);
            alertRedemption = true;
        }
        else
        {
            // With no error, polling continues every 0.25 s while the count is positive, so a
            // stall can still be caught.
            if(ticketCheck > 0 && lastTicketChange > 1)
            {
                CancelInvoke("CheckRedemptionError");
                Invoke("CheckRedemptionError", 0.25f);
            }
            redemptionError.gameObject.SetActive(false);
            alertRedemption = false;
        }
        return hasRedemptionErrors;
    }

    /// <summary>
    /// Sends the static player fields through netPlayerCom when one exists. Any exception is logged
    /// and swallowed, so a failed send does not interrupt the caller.
    /// </summary>
    public static void SendNetplayerInfo()
    {
        if(netPlayerCom == null)
            return;
        try
        {
            netPlayerCom.SendPlayerInfo(playerUser, playerName, playerSongCount, playerBestScore, playerBestPercent, playerGameScore, playerNoteScore, playerLevel, playerDifficulty, playerDifficultyCategory, venueID, venueUser, venueName, venuePlayer, playerAvatarCustom);
        }
        catch(Exception e)
        {
            Debug.Log("GlobalVars | SendNetplayerInfo() | ERROR: " + e.Message);
        }
    }

    /// <summary>
    /// Toggles the logout window. Nothing happens during gameplay, and on the song select screen it
    /// works only while the state is song select.
    /// </summary>
    public virtual void AccountSettingsHit()
    {
        if(playerscreen != screen.gameplay && (playerscreen != screen.songselect || playerstate == state.songselect))
            mobileLogoutWindow.gameObject.SetActive(!mobileLogoutWindow.gameObject.activeSelf);
    }

    /// <summary>
    /// For a logged-in player, opens the purchase window set up for the unlock-all status and
    /// relocalizes the confirm popup and song pack texts before they are shown.
    /// </summary>
    public virtual void CoinsButtonHit()
    {
        if(HelperMethods.Decrypt(playerLogin))
        {
            UIMobilePurchaseWindow.SetWindow(HelperMethods.Decrypt(playerUnlockAll));
            UIMobilePurchaseWindow.ShowWindow();
            UIConfirmPopupController.Hide(UIConfirmPopup.ConfirmType.MultiBuy, true);
            UIConfirmPopupController.LocalizeAll(Lang.Str("mob_confirmdialog_item"), Lang.Str("mob_confirmdialog_itemprice"), Lang.Str("mob_morecoinsneeded"));
            UISongPackDisplay.Localize(Lang.Str("mob_buytrack_pack_item"), Lang.Str("gen_numoff_num"));
        }
    }

    /// <summary>
    /// Text-field callback. Input is ignored while a login or registration runs, because
    /// AttemptMobileLogin saves un after the reply arrives, and a change in between would store a
    /// different name from the one sent.
    /// </summary>
    public virtual void EnterUN(string arg0)
    {
        if(!loggingIn && !registering)
            un = arg0;
    }

    public virtual void EnterPW(string arg0)
    {
        if(!loggingIn && !registering)
            pw = arg0;
    }

    /// <summary>
    /// Starts one manual login with the typed name, the typed password and an empty token. Further
    /// presses are ignored while loggingIn or registering is set.
    /// </summary>
    public virtual void LoginSubmitButtonHit()
    {
        if(!loggingIn && !registering)
        {
            loggingIn = true;
            string url = QRManager.instance.GenerateManualMobileLoginURL(un, pw, string.Empty);
            StartCoroutine(AttemptMobileLogin(url));
        }
    }
    /// <summary>
    /// Registration field callbacks use the same busy guard as EnterUN.
    /// </summary>
    public virtual void EnterRegisterUsername(string arg0)
    {
        if(!loggingIn && !registering)
            registerUsername = arg0;
    }

    public virtual void EnterRegisterPassword(string arg0)
    {
        if(!loggingIn && !registering)
            registerPassword = arg0;
    }

    public virtual void EnterRegisterPasswordMatch(string arg0)
    {
        if(!loggingIn && !registering)
            registerPasswordMatch = arg0;
    }

    public virtual void EnterRegisterEmailAddress(string arg0)
    {
        if(!loggingIn && !registering)
            registerEmailAddress = arg0;
    }

    /// <summary>
    /// Logs in to Facebook first when needed, with RegisterAuthCallback continuing the flow. An
    /// existing session goes straight to HandleFBLogin.
    /// </summary>
    public virtual void RegisterWithFacebookButtonHit()
    {
        if(!SocialPluginManager.FBIsLoggedIn())
            StartCoroutine(SocialPluginManager.LogInWithReadPermissions(RegisterAuthCallback));
        else
            StartCoroutine(HandleFBLogin());
    }

    public virtual void RegisterWithGoogleButtonHit() { }

    /// <summary>
    /// Closes the username form used for new Facebook accounts and ends the Facebook session.
    /// </summary>
    public virtual void CancelSpecialLogin()
    {
        mobileSpecialRegisterWindow.gameObject.SetActive(false);
        SocialPluginManager.FBLogout();
    }

    /// <summary>
    /// Continues only with an access token that has the email permission; otherwise it shows the
    /// connection error and logs out of Facebook. A result without a session counts as a cancel and
    /// is only logged.
    /// </summary>
    public virtual void RegisterAuthCallback(ILoginResult result)
    {
        if(SocialPluginManager.FBIsLoggedIn())
        {
            AccessToken aToken = SocialPluginManager.FBGetCurrentAccessToken();
            if(aToken != null && aToken.Permissions.Contains("email"))
                StartCoroutine(HandleFBLogin());
            else
            {
                ShowLoginErrorPopup("badconnection");
                SocialPluginManager.FBLogout();
            }
        }
        else
            Debug.Log("User cancelled login");
    }

    /// <summary>
    /// Asks the account service whether the Facebook user id belongs to an account. A success with
    /// an empty user opens the username form for a new account. A found user logs in with the
    /// Facebook token in place of a password. A failed request or an unsuccessful result shows the
    /// connection error.
    /// </summary>
    public virtual IEnumerator HandleFBLogin()
    {
        if(SocialPluginManager.FBIsLoggedIn())
        {
            AccessToken aToken = SocialPluginManager.FBGetCurrentAccessToken();
            string userID = aToken == null ? string.Empty : aToken.UserId;
            string tokenString = aToken == null ? string.Empty : aToken.TokenString;

            string newCheckFBUserUrl = HelperMethods.Decrypt(Communications.instance.getFBAccountUrl);
            // The user id is URL-escaped before it is appended as the only query parameter.
            newCheckFBUserUrl += "?FB_USER_ID=" + WWW.EscapeURL(userID);


            WWW checkFBUserWWW = new WWW(newCheckFBUserUrl);
            yield return checkFBUserWWW;

            if(string.IsNullOrEmpty(checkFBUserWWW.error))
            {
                // The reply is URL-unescaped first and then parsed as JSON into
                // FBLoginRequestResult.
                FBLoginRequestResult result = JsonUtility.FromJson<FBLoginRequestResult>(WWW.UnEscapeURL(checkFBUserWWW.text));
                if(result.success)
                {
                    if(string.IsNullOrEmpty(result.user)) // Failed to find FB account
                    {
                        mobileSpecialRegisterWindow.gameObject.SetActive(true);
                    }
                    else if(!loggingIn && !registering)
                    {
                        // Reached only when no other login or registration is running; otherwise
                        // the found account is ignored.
                        loggingIn = true;
                        un = result.user;
                        string url = QRManager.instance.GenerateManualMobileLoginURL(result.user, string.Empty, tokenString);
                        StartCoroutine(AttemptMobileLogin(url));
                    }
                }
                else
                {
                    Debug.Log ("GlobalVars | MobileRegisterAttempt() | WWW failed: " + result.error);
                    ShowLoginErrorPopup ("badconnection");
                }
            }
            else
                ShowLoginErrorPopup ("badconnection");


        }
    }

    /// <summary>
    /// Validates in a fixed order and shows only the first failure: empty username, username under
    /// 3 characters, empty email, empty password (reported as nulluser), password under 4
    /// characters, and mismatched confirmation. A 2-letter name therefore reports usershort even
    /// when the password is also empty.
    /// </summary>
    public virtual void RegisterButtonHit()
    {
        if (string.IsNullOrEmpty(registerUsername))
        {
            ShowLoginErrorPopup("nulluser");
        }
        else if(registerUsername.Length < 3)
        {
            ShowLoginErrorPopup("usershort");
        }
        else if (string.IsNullOrEmpty(registerEmailAddress))
        {
            ShowLoginErrorPopup("bademail");
        }
        else if(string.IsNullOrEmpty(registerPassword))
        {
            ShowLoginErrorPopup("nulluser");
        }
        else if(registerPassword.Length < 4)
        {
            ShowLoginErrorPopup("passshort");
        }
        else if(registerPassword != registerPasswordMatch)
        {
            ShowLoginErrorPopup("badpassmatch");
        }
        else if (!loggingIn && !registering) {
            string url = QRManager.instance.GenerateRegisterURL(registerUsername, registerPassword, registerEmailAddress, string.Empty, string.Empty);
            StartCoroutine(AttemptMobileRegister(url, registerUsername, registerPassword));
        }
    }


    /// <summary>
    /// Sends the registration request and reads a slash-separated reply, decrypted when
    /// HelperMethods.Decrypt returns non-null and then URL-unescaped. invalid shows the reason
    /// given in the second field. validreg shows the check-email message and keeps the name and
    /// password in un and pw. registersuccess closes the special form and logs in at once with
    /// those credentials. Any other reply is only logged.
    /// </summary>
    public virtual IEnumerator AttemptMobileRegister(string url, string user, string pass)
    {
        WWW www = new WWW(url);
        yield return www;
        registering = true;
        if(string.IsNullOrEmpty(www.error))
        {
            string regWWW = (HelperMethods.Decrypt(www.text) == null ? www.text : HelperMethods.Decrypt(www.text));
            regWWW = WWW.UnEscapeURL(regWWW);
            string[] words = Helpers.SplitString("/", regWWW, BreakOptions.NoLines);
            if(words[0] == "invalid")
                ShowLoginErrorPopup(words[1]);
            else if(words[0] == "validreg")
            {
                ShowRegisterSuccessPopup();
                un = user;
                pw = pass;
            }
            else if(words[0] == "registersuccess")
            {
                mobileSpecialRegisterWindow.gameObject.SetActive(false);
                un = user;
                pw = pass;
                string requestLogin = QRManager.instance.GenerateManualMobileLoginURL(un, pw, string.Empty);
                StartCoroutine(AttemptMobileLogin(requestLogin));
            }
            else
                Debug.Log("GlobalVars | MobileRegisterAttempt() | WWW failed to be parsed: " + www.text);
        }
        else
        {
            Debug.Log("GlobalVars | MobileRegisterAttempt() | WWW failed: " + www.error);
            ShowLoginErrorPopup("badconnection");
        }
        registering = false;
        yield break;
    }

    /// <summary>
    /// Reads the same reply format as AttemptMobileRegister. On registersuccess it runs
    /// HandleFBLogin again, which now finds the new account and logs in with the Facebook token.
    /// </summary>
    public virtual IEnumerator AttemptFBMobileRegister(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        registering = true;
        if(string.IsNullOrEmpty(www.error))
        {
            string regWWW = (HelperMethods.Decrypt(www.text) == null ? www.text : HelperMethods.Decrypt(www.text));
            regWWW = WWW.UnEscapeURL(regWWW);
            string[] words = Helpers.SplitString("/", regWWW, BreakOptions.NoLines);
            if(words[0] == "invalid")
                ShowLoginErrorPopup(words[1]);
            else if(words[0] == "registersuccess")
            {
                mobileSpecialRegisterWindow.gameObject.SetActive(false);
                StartCoroutine(HandleFBLogin());
            }
            else
                Debug.Log("GlobalVars | MobileFBRegisterAttempt() | WWW failed to be parsed: " + www.text);
        }
        else
        {
            Debug.Log("GlobalVars | MobileFBRegisterAttempt() | WWW failed: " + www.error);
            ShowLoginErrorPopup("badconnection");
        }
        registering = false;
    }

    /// <summary>
    /// Keeps the username of a successful login, which AttemptAutomaticLogin and the mobile menu
    /// read back; an empty name is not stored.
    /// </summary>
    public virtual void TrySaveLogin(string username)
    {
        if(string.IsNullOrEmpty(username))
            return;
        SaveData.SetString("mobile-login-un", username);
        SaveData.Save();
    }

    /// <summary>
    /// Starts up to three automatic login attempts, 10 seconds apart.
    /// </summary>
    public virtual void AutomaticLogin()
    {
        StartCoroutine(AttemptAutomaticLogin(3, 10f));
    }

    /// <summary>
    /// A pass tries only while a stored username and token exist and no player is logged in. A pass
    /// that tries waits delayBetweenAttempts, while a pass that does not try moves on without
    /// waiting, so after a success the remaining passes end in the same frame. If every try fails
    /// and the credentials are still stored, Logout(true) resets the session but keeps the
    /// credentials for the next attempt.
    /// </summary>
    private IEnumerator AttemptAutomaticLogin(int numAttempts, float delayBetweenAttempts)
    {
        for(int i = 0; i < numAttempts; i++)
        {
            if(SaveData.HasKey("mobile-login-un") && SaveData.HasKey("mobile-login-token") && !HelperMethods.Decrypt(playerLogin))
            {
                loggingIn = true;
                un = SaveData.GetString("mobile-login-un");
                // An empty URL skips the request, but the pass still waits.
                string l_url = QRManager.instance.GenerateAutomaticMobileLoginURL(un, SaveData.GetString("mobile-login-token"));
                if(!string.IsNullOrEmpty(l_url))
                    StartCoroutine(AttemptMobileLogin(l_url));
                yield return new WaitForSeconds(delayBetweenAttempts);
            }
        }

        if(!HelperMethods.Decrypt(playerLogin) && SaveData.HasKey("mobile-login-un") && SaveData.HasKey("mobile-login-token"))
            Logout(true);
    }

    /// <summary>
    /// Ends the Facebook session and removes the stored username and token, so
    /// AttemptAutomaticLogin stops trying and ResetMobileMenu shows the login button again.
    /// </summary>
    public static void RemoveUserLoginInfo()
    {
        SocialPluginManager.FBLogout();
        SaveData.SetString("mobile-login-un", string.Empty);
        SaveData.SetString("mobile-login-token", string.Empty);
        SaveData.DeleteKey("mobile-login-un");
        SaveData.DeleteKey("mobile-login-token");
        SaveData.Save();
    }

    /// <summary>
    /// Reuses the error popup with a success header and the check-email texts.
    /// </summary>
    public virtual void ShowRegisterSuccessPopup()
    {
        loginErrorHeader.text = Lang.Str("web_registersuccess");
        loginErrorText.text = Lang.Str("web_reg_checkemail") + "\n\n" + Lang.Str("web_reg_authneeded_short");

        loginErrorPopup.SetActive(true);
    }

    /// <summary>
    /// Maps a reason code from the client or the server to a Lang key; nulluser and nullpass share
    /// one message. An unknown reason is used as the key itself, so a server reason can name its
    /// own string. A null or empty reason leaves the previous text in place, although the header is
    /// still reset and the popup still shown.
    /// </summary>
    public virtual void ShowLoginErrorPopup(string reason)
    {
        loginErrorHeader.text = Lang.Str("mob_login_error");
        string checkString = null;
        switch(reason)
        {
            case "banned":
                checkString = "web_acct_ban";
                break;
            case "badconnection":
                checkString = "mob_login_error_connection";
                break;
            case "nulluser":
                checkString = "mob_login_error_blank";
                break;
            case "nullpass":
                checkString = "mob_login_error_blank";
                break;
            case "nullmidormpass":
                checkString = "mob_login_error_nullmid";
                break;
            case "nosuchuser":
                checkString = "mob_login_error_user";
                break;
            case "badpassword":
                checkString = "mob_login_error_password";
                break;
            case "passshort":
                checkString = "web_error_passshort";
                break;
            case "badpassmatch":
                checkString = "web_error_passmatch";
                break;
            case "usershort":
                checkString = "web_error_usershort";
                break;
            case "badpasstoken":
                checkString = "mob_login_error_passtoken";
                break;
            case "bademail":
                checkString = "web_error_validemail";
                break;
            case "registersuccess":
                checkString = "web_registersuccess";
                break;
            default:
                checkString = reason;
                break;
        }
        if(!string.IsNullOrEmpty(checkString))
            loginErrorText.text = Lang.Str(checkString);

        loginErrorPopup.SetActive(true);
    }

    public virtual void HideLoginErrorPopup()
    {
        loginErrorPopup.SetActive(false);
    }

    /// <summary>
    /// Sends a login request and reads a slash-separated reply. validregistered carries the player
    /// id in the second field and, in the third, the rest of the record joined by
    /// textStringSeparator with the token first. The token and username are stored, and Login
    /// starts with the id, machineID and that rest. Any other reply whose second field is non-empty
    /// shows that field as the error reason. A one-field reply or a failed request shows the
    /// connection error.
    /// </summary>
    public virtual IEnumerator AttemptMobileLogin(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        loggingIn = true;
        if(string.IsNullOrEmpty(www.error))
        {
            // When HelperMethods.Decrypt returns null, the reply is used as sent.
            string wwwe = HelperMethods.Decrypt(www.text) == null ? www.text : HelperMethods.Decrypt(www.text);
            wwwe = WWW.UnEscapeURL(wwwe);
            string[] words = Helpers.SplitString("/", wwwe, BreakOptions.NoLines);
            if(words == null || words.Length <= 0)
                ShowLoginErrorPopup("badconnection");
            else
            {
                if(words.Length > 1)
                {
                    if(words[0] == "validregistered")
                    {
                        loggingIn = false;
                        // The username and token (the machine pass that leads the reply's last part)
                        // are stored before the login request so automatic login can reuse them.
                        SaveData.SetString("mobile-login-token", Helpers.SplitString(textStringSeparator, words[2], BreakOptions.NoLines)[0]);
                        TrySaveLogin(un);
                        // With the default separator, id 42, machineID 100300 and a rest starting
                        // tok** give 42**100300**tok**..., which Login splits back into player id,
                        // machine id and token.
                        StartCoroutine(Login(words[1].ToString() + textStringSeparator + machineID + textStringSeparator + words[2].ToString()));
                    }
                    else if(words[1].Length > 0)
                        ShowLoginErrorPopup(words[1].ToString());
                }
                else
                    ShowLoginErrorPopup("badconnection");
            }
        }
        else
            ShowLoginErrorPopup("badconnection");
        loggingIn = false;
        yield break;
    }

    /// <summary>
    /// Opens the registration form prefilled with the name and password typed for login, with the
    /// confirmation and email cleared. Each field and its backing string are set together so they
    /// stay in step.
    /// </summary>
    public virtual void LoginSignupButtonHit()
    {
        HideLoginErrorPopup();

        regUsernameField.text = un;
        registerUsername = un;

        regPasswordField.text = pw;
        registerPassword = pw;

        regPasswordMatchField.text = string.Empty;
        registerPasswordMatch = string.Empty;

        regEmailField.text = string.Empty;
        registerEmailAddress = string.Empty;

        mobileRegisterWindow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Finishes a new Facebook-linked account with the chosen username. Only the length checks of
    /// RegisterButtonHit apply, because no password or email is sent; the Facebook user id and
    /// token from the current access token go in their place. Without a token, nothing happens.
    /// </summary>
    public virtual void FBSignupButtonHit()
    {
        // Finish up FB signups here
        if (string.IsNullOrEmpty(registerUsername))
        {
            ShowLoginErrorPopup("nulluser");
        }
        else if(registerUsername.Length < 3)
        {
            ShowLoginErrorPopup("usershort");
        }
        else if (!loggingIn && !registering)
        {
            AccessToken aToken = AccessToken.CurrentAccessToken;
            if(aToken != null)
            {
                string url = QRManager.instance.GenerateRegisterURL(registerUsername, string.Empty, string.Empty, aToken.UserId, aToken.TokenString);
                StartCoroutine(AttemptFBMobileRegister(url));
            }
        }
    }

    /// <summary>
    /// Opens the privacy policy page for the current Lang.language, falling back to the default
    /// page for languages that have no page of their own.
    /// </summary>
    public virtual void PolicyButtonHit()
    {
        Localization language = Lang.language;

        if(language == Localization.Korean)
            Application.OpenURL("https://www.skylane.example/privacy-policy/privacy-policy-ko/");
        else if(language == Localization.Chinese)
            Application.OpenURL("https://www.skylane.example/privacy-policy/privacy-policy-zhcn/");
        else if(language == Localization.Japanese)
            Application.OpenURL("https://www.skylane.example/privacy-policy/privacy-policy-ja/");
        else if(language == Localization.German)
            Application.OpenURL("https://www.skylane.example/privacy-policy/privacy-policy-de/");
        else if(language == Localization.French)
            Application.OpenURL("https://www.skylane.example/privacy-policy/privacy-policy-fr/");
        else if(language == Localization.Spanish)
            Application.OpenURL("https://www.skylane.example/privacy-policy/privacy-policy-es/");
        else if(language == Localization.Russian)
            Application.OpenURL("https://www.skylane.example/privacy-policy/privacy-policy-ru/");
        else if(language == Localization.Italian)
            Application.OpenURL("https://www.skylane.example/privacy-policy/privacy-policy-it/");
        else if(language == Localization.Arabic)
            Application.OpenURL("https://www.skylane.example/privacy-policy/privacy-policy-ar/");
        else if(language == Localization.Indonesian)
            Application.OpenURL("https://www.skylane.example/privacy-policy/privacy-policy-id/");
        else if(language == Localization.Thai)
            Application.OpenURL("https://www.skylane.example/privacy-policy/privacy-policy-th/");
        else
            Application.OpenURL("https://www.skylane.example/privacy-policy/");
    }

    /// <summary>
    /// Toggles the login window and swaps the button between its login and close labels. Closing
    /// the window also closes both registration forms. Any error popup is hidden either way.
    /// </summary>
    public virtual void LoginButtonHit()
    {
        mobileLoginWindow.gameObject.SetActive(!mobileLoginWindow.gameObject.activeSelf);

        if(mobileLoginWindow.gameObject.activeSelf)
        {
            loginButtonText.gameObject.SetActive(false);
            closeButtonText.gameObject.SetActive(true);
        }
        else
        {
            mobileRegisterWindow.gameObject.SetActive(false);
            mobileSpecialRegisterWindow.gameObject.SetActive(false);

            loginButtonText.gameObject.SetActive(true);
            closeButtonText.gameObject.SetActive(false);
        }
        HideLoginErrorPopup();
    }

    /// <summary>
    /// Opens the account settings page URL returned by QRManager.
    /// </summary>
    public virtual void AccountOptionsButtonHit()
    {
        Application.OpenURL(QRManager.instance.GetSettingsURL());
    }

    /// <summary>
    /// Acts only on resume. It retries automatic login when nobody is logged in. It reconnects to
    /// the game server when online, outside gameplay and not returning from an ad or purchase
    /// dialog. AdController.inDialogue is cleared last, after the reconnect check has read it, so
    /// returning from an ad skips exactly one reconnect.
    /// </summary>
    public virtual void OnApplicationPause(bool pauseStatus)
    {
        if(!pauseStatus && !HelperMethods.Decrypt(playerLogin))
            AutomaticLogin();

        if(!pauseStatus && online && UNETClient.instance != null && !AdController.inDialogue && !IAPController.inDialogue && playerscreen != screen.gameplay)
            UNETClient.instance.ReconnectToGameServer();

        if(!pauseStatus && AdController.inDialogue)
            AdController.inDialogue = false;
    }

    /// <summary>
    /// Writes the XP, level, gamescore and next-level texts. Gamescore is shown times 10 with group
    /// separators, so 123.4 shows as 1,234. The remaining XP is playerXPNextLevel minus
    /// playerNoteScore, so 5000 - 3200 shows as 1,800.
    /// </summary>
    public virtual void SetXP()
    {
        xpText.text = playerNoteScore.ToString("N0");
        medalText.text = playerLevel.ToString("F0");
        playerGamescoreText.text = (playerGameScore * 10).ToString("N0");
        xpRemainingText.text = string.Format(Lang.Str("head_next"), (playerXPNextLevel - playerNoteScore).ToString("N0") + " <size=80%><sprite=52 tint=1></size>");

        Assets.instance.GetBadge(medalImage, playerLevel);
    }

    /// <summary>
    /// Splits a login record on "**" into at least 18 fields. A shorter record, or a non-numeric
    /// id, score or setting, throws before any player field changes and ends the coroutine. A
    /// record for a player other than the current one must pass QRManager.Authenticate with its
    /// machine pass, or it is only logged; the same player id skips that check. On success it fills
    /// the player fields, switches the mobile menu to the account view, starts credit and purchase
    /// handling and loads song data. In an evaluation replay it also adds the XP bonus and saves
    /// the score once.
    /// </summary>
    public virtual IEnumerator Login(string loginArgs) //used by the Communications class.
    {
        mobileLoginName.text = Lang.Str("serv_net_connecting");
        float newscale = Helpers.ScaleMultiple(mobileLoginName, 323, BoundsType.Constrain);
        mobileLoginName.transform.localScale = new Vector3(newscale, mobileLoginName.transform.localScale.y, mobileLoginName.transform.localScale.z);
        playerGamescoreText.text = Lang.Str("loading_default");

        loginEach = Helpers.SplitString("**", loginArgs, BreakOptions.NoLines);

        int l_playerid = int.Parse(loginEach[0]);   // Player ID from the server
        int l_machineid = int.Parse(loginEach[1]);  // Machine ID the server expects reports from
        string l_machinepass = loginEach[2];        // Authetication password this machine will use to trust communication from the server & vice versa
        string l_username = loginEach[3];           // Unique username for the Player
        string l_displayname = loginEach[4];        // Display name for the player (what appears on the website and in the NeonFM)
        string l_avatar = loginEach[5];     // Was a custom avatar approved by the server
        // The score arrives as a float string and is truncated to an int.
        int l_score = (int)float.Parse(loginEach[6]);   // Server authoritative gamescore
        int l_color = int.Parse(loginEach[7]);  // Default / last note color used by the Player
        int l_speed = int.Parse(loginEach[8]);  // Default / last note speed used by the Player
        bool l_m_pro = Helpers.Int2Bool(loginEach[9]);  // Default / last pro mode setting
        bool l_m_triple = Helpers.Int2Bool(loginEach[10]);  // Default / last triple mode setting
        bool l_m_mini = Helpers.Int2Bool(loginEach[11]);    // Default / last mini mode setting
        bool l_m_hidden = Helpers.Int2Bool(loginEach[12]);  // Default / last hidden mode setting
        bool l_m_sudden = Helpers.Int2Bool(loginEach[13]);  // Default / last sudden mode setting
        bool l_m_stealth = Helpers.Int2Bool(loginEach[14]); // Default / last stealth mode setting
        bool l_m_noholds = Helpers.Int2Bool(loginEach[15]); // Default / last noholds mode setting
        bool l_m_nojumps = Helpers.Int2Bool(loginEach[16]); // Default / last nojumps mode setting
        int l_userOffset = int.Parse(loginEach[17]);    // Default / last userOffset setting

        if(l_playerid != playerID && !QRManager.instance.Authenticate(l_machinepass))
        {
            Debug.Log("Login attempted for playerID " + l_playerid + " (" + l_displayname + ") and failed authentication.");
        }
        else
        {
            attractWaitElapsed = 0;

            attractWaitPreview = attractWaitPreviewLogin;

            playerID = l_playerid;
            InGameCredits.CurrentPlayerID = playerID;
            playerUser = l_username;
            playerName = l_displayname;

            neonLogo.SetActive(false);

            mobileLoginName.text = playerName;
            newscale = Helpers.ScaleMultiple(mobileLoginName, 323, BoundsType.Constrain); // Expand width of material to cover overlay box as much as possible
            mobileLoginName.transform.localScale = new Vector3(newscale, mobileLoginName.transform.localScale.y, mobileLoginName.transform.localScale.z);

            mobileAccountInfo.gameObject.SetActive(true);
            mobileLoginButton.gameObject.SetActive(false);
            // During gameplay the coins tab stays hidden and the logout window is closed instead.
            if(playerscreen != screen.gameplay)
                mobileCoinsButton.gameObject.SetActive(true);
            else
                mobileLogoutWindow.gameObject.SetActive(false);

            IAPController.instance.OnLogin();

            Communications.lastPlayerID = playerID;
            samePlayer = true;
            // playerLogin is already true when the avatar check below runs, so whether the avatar
            // is requested depends only on playerAvatarCustom.
            playerLogin = true;
            StartCoroutine(InGameCredits.OnMobileLogin(this));
            if(playerstate != state.singlegame && playerstate != state.netgame)
                playerNoTroll = true;

            InputOptions.instance.RedrawStage();

            //generate the mobile QR for the logged-in user
            QRManager.instance.GenerateQRRepeating();

            // Get avatar from server
            if(!HelperMethods.Decrypt(playerLogin) || !playerAvatarCustom)
                StartCoroutine(SetAvatar(l_avatar));

            // Song select, difficulty select and the net lobby refresh their online scores. In
            // gameplay, the evaluation screen updates its login bubble and the logout prompt is
            // hidden.
            if(playerstate == state.songselect || playerstate == state.difficultyselect || playerstate == state.netlobby)
            {
                if(SongSelectGUI.instance != null)
                    SongSelectGUI.instance.PollOnlineScores();
            }
            else if(playerscreen == screen.gameplay)
            {
                if(EvaluationGUI.instance != null)
                    EvaluationGUI.instance.CheckLoginBubble();
                playerLogoutPrompt.SetActive(false);
            }

            // Waits for the player's song data; the replay scoring below runs only after this
            // returns.
            yield return StartCoroutine(Communications.instance.GetUserSongData());

            if(playerscreen == screen.gameplay && replay)
            {
                StartCoroutine(EvaluationGUI.instance.ShowAndCalcXPBonus());
                // savedGame stops the score from being saved twice for the same game.
                if(RenderOptions.instance != null && !RenderOptions.instance.savedGame)
                {
                    Communications.instance.StartSaveScore();
                    RenderOptions.instance.savedGame = true;
                }
            }
        }
    }

    /// <summary>
    /// A manual logout also forgets the stored credentials.
    /// </summary>
    public virtual void Logout()
    {
        Logout(false);
    }
    //One can pass true for preserveLoginInfo if you are not 'manually' logging out. Passing false logs you out as expected.
    public virtual void Logout(bool preserveLoginInfo)
    {
        // The IAP logout runs before the player fields are reset. The stored credentials are
        // removed before ResetMobileMenu runs, so that it shows the login button.
        loggingIn = false;
        samePlayer = false;
        playerNoTroll = false;
        playerSortType = defaultSortType;
        playerLogin = false;
        if(!preserveLoginInfo)
            IAPController.instance.OnLogout();
        ResetPlayerinfo();
        if(!preserveLoginInfo)
            RemoveUserLoginInfo();

        ResetMobileMenu();

        UIMobilePurchaseWindow.HideWindow();
        UISongPackWindow.HideWindow();
        InGameCredits.OnMobileLogout();
        // Song select reloads its high scores.
        if(SongSelectGUI.instance != null)
            StartCoroutine(SongSelectGUI.instance.GetHighScores(true));

        if(playerscreen == screen.gameplay && typeof(EvaluationGUI) != null && EvaluationGUI.instance != null)
            EvaluationGUI.instance.CheckLoginBubble();
    }

    /// <summary>
    /// Returns the mobile menu to the logged-out layout. The login button shows only when no
    /// username is stored, and a stored username keeps it hidden.
    /// </summary>
    public virtual void ResetMobileMenu()
    {
        neonLogo.SetActive(true);
        HideLoginErrorPopup();

        mobileRegisterWindow.gameObject.SetActive(false);
        mobileSpecialRegisterWindow.gameObject.SetActive(false);
        mobileLoginWindow.gameObject.SetActive(false);
        mobileLogoutWindow.gameObject.SetActive(false);
        mobileAccountInfo.gameObject.SetActive(false);

        mobileCoinsButton.gameObject.SetActive(false);

        if(!SaveData.HasKey("mobile-login-un"))
        {
            loginButtonText.text = Lang.Str("mob_menu_login");
            mobileLoginButton.gameObject.SetActive(true);
            loginButtonText.gameObject.SetActive(true);
            closeButtonText.gameObject.SetActive(false);
        }
        else
            mobileLoginButton.gameObject.SetActive(false);

        mobilePauseButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// For a non-empty approval flag when there is no custom avatar yet, first resets to the
    /// default avatar. When online and the flag is approved, it downloads the player's image by
    /// username into a new 128x128 texture on a copy of avatarMaterial and builds a sprite from it.
    /// A null or empty flag, or an existing custom avatar, only reassigns the displayed image from
    /// mobileAvatarSprite.
    /// </summary>
    public virtual IEnumerator SetAvatar(string avatar_approved)
    {
        if(!string.IsNullOrEmpty(avatar_approved) && !playerAvatarCustom)
        {
            avatarMaterial.mainTexture = Assets.instance.defaultAvatar;
            mobileAvatarSprite = Assets.instance.defaultAvatarSprite;
            // Check if avatar has been approved
            if(online && string.Equals(avatar_approved, "approved"))
            {
                // The avatar is marked custom before the download finishes, so a second call
                // during the download does not start another one.
                playerAvatarCustom = true;
                string avatarUrl = HelperMethods.Decrypt(Communications.instance.avatarUrl) + playerUser + ".jpg";
                WWW wwwAva = new WWW(avatarUrl);
                yield return StartCoroutine(Helpers.ParseWWW(wwwAva));

                avatarMaterial = new Material(avatarMaterial);
                playerAvatar = null;
                TextureFormat l_format = TextureFormat.ARGB32;
                l_format = TextureFormat.ETC_RGB4;

                playerAvatar = new Texture2D(128, 128, l_format, false);
                wwwAva.LoadImageIntoTexture(playerAvatar);
                avatarMaterial.mainTexture = playerAvatar;
                mobileAvatarSprite = Sprite.Create((Texture2D)avatarMaterial.mainTexture, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
                wwwAva.Dispose();
            }
        }
        mobileAvatar.sprite = mobileAvatarSprite;
        yield break;
    }

    /// <summary>
    /// Keeps UIEmptyGraphic.show in step with the debug flag.
    /// </summary>
    public static void SetDebugTouchHitBoxes(bool show)
    {
        debugShowTouchBoxes = show;
        UIEmptyGraphic.show = debugShowTouchBoxes;
    }

    /// <summary>
    /// Registers the singleton before anything else uses instance, resets the state and screen to
    /// startup, and starts the repeating alert and inactivity checks and the first external prefs
    /// poll.
    /// </summary>
    public virtual void Awake()
    {
        instance = this;
        SetDebugTouchHitBoxes(debugShowTouchBoxes);
        playerstate = state.startup;
        playerscreen = screen.startup;
        StartCoroutine(ClearMods());
        InvokeRepeating("CheckAlerts", 0, 0.25f);
        // Inactivity counts in seconds toward timeAttract; the external prefs poll reschedules itself.
        InvokeRepeating("IncreaseTimeInactive", 1, 1);
        Invoke("LoadExternalPrefs", loadPrefsRate);
        // The injection callback here only logs the detection.
        InjectionDetector.StartDetection(OnInjectionDetected);
        pauseResumeText[0].gameObject.SetActive(false);
        pauseResumeText[1].gameObject.SetActive(false);
    }

    void OnInjectionDetected()
    {
        Debug.Log("Possible Injection Detected.");
    }

    /// <summary>
    /// Runs every 0.25 s and keeps alertObject active exactly while alertRedemption is set,
    /// changing it only when the two differ.
    /// </summary>
    public virtual void CheckAlerts()
    {
        if(alertObject != null)
        {
            if(alertRedemption && !alertObject.activeSelf)
                alertObject.SetActive(true);
            else if(!alertRedemption && alertObject.activeSelf)
                alertObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reads the stored machine id, using 100300 when none exists, and writes it straight back so
    /// the id persists across runs. machineIDSet records that this has run.
    /// </summary>
    public static void GetMachineID()
    {
        int tempModelStartValue = 100100;
        tempModelStartValue = 100300;
        machineID = SaveData.GetInt("settings-machineID", tempModelStartValue);
        SaveData.SetInt("settings-machineID", machineID);
        SaveData.Save();
        machineIDSet = true;
    }

    /// <summary>
    /// Sets fixed venue values, stores them and resets the player info. It then reads the default
    /// high-score and player names back from the keys just written, so they take the venue name and
    /// venue player values.
    /// </summary>
    public static void GetVenueID()
    {
        venueID = 23;
        venueUser = "android";
        venueName = "Android";
        venuePlayer = "Android user";
        SaveData.SetInt("settings-venueID", venueID);
        SaveData.SetString("settings-venueIDUser", venueUser);
        SaveData.SetString("settings-venueIDName", venueName);
        SaveData.SetString("settings-venueIDPlayer", venuePlayer);
        instance.ResetPlayerinfo();
        defaultHighScoreName = SaveData.GetString("settings-venueIDName", "Skylane");
        defaultPlayerName = SaveData.GetString("settings-venueIDPlayer", "Sky");
    }

    /// <summary>
    /// Sets one mod and redraws the icons. noTwoHits and noThreeHits exclude each other: setting
    /// either clears the other, even when the new status is false.
    /// </summary>
    public virtual void SetMod(mod newmod, bool status)
    {
        if(newmod == mod.pro)
            proMode = status;
        if(newmod == mod.triple)
            tripleMode = status;
        if(newmod == mod.mini)
            miniMode = status;
        if(newmod == mod.noTwoHits)
        {
            noTwoHits = status;
            noThreeHits = false;
        }
        if(newmod == mod.noThreeHits)
        {
            noThreeHits = status;
            noTwoHits = false;
        }
        ShowMods();
    }

    /// <summary>
    /// Flips one mod. The two checks after it keep at most one of noTwoHits and noThreeHits on,
    /// clearing noThreeHits when both are set.
    /// </summary>
    public virtual void ToggleMod(mod newmod)
    {
        if(newmod == mod.pro)
            proMode = !proMode;
        if(newmod == mod.triple)
            tripleMode = !tripleMode;
        if(newmod == mod.mini)
            miniMode = !miniMode;
        if(newmod == mod.noTwoHits)
            noTwoHits = !noTwoHits;
        if(newmod == mod.noThreeHits)
            noThreeHits = !noThreeHits;

        if(noTwoHits)
            noThreeHits = false;
        if(noThreeHits)
            noTwoHits = false;

        ShowMods();
    }

    /// <summary>
    /// Icon slots 0 to 2 follow pro, triple and mini. Slot 3 is shared by the two hit-limit mods
    /// and takes its sprite from whichever is on. Slot 4 is always hidden. mods needs five entries
    /// and modsImages at least five.
    /// </summary>
    public virtual void ShowMods()
    {
        mods[0].SetActive(proMode);
        mods[1].SetActive(tripleMode);
        mods[2].SetActive(miniMode);

        if(noThreeHits || noTwoHits)
        {
            mods[3].SetActive(true);
            if(noTwoHits)
                ((UnityEngine.UI.Image)mods[3].GetComponent(typeof(UnityEngine.UI.Image))).sprite = modsImages[4]; //NH
            if(noThreeHits)
                ((UnityEngine.UI.Image)mods[3].GetComponent(typeof(UnityEngine.UI.Image))).sprite = modsImages[3]; //TH
        }
        else
            mods[3].SetActive(false);

        mods[4].SetActive(false);
    }

    /// <summary>
    /// Resets pro, triple and userOffset and hides every mod icon, but only after gameplay has
    /// ended. Mini mode is left as it is. Awake and LoadSettings both start this.
    /// </summary>
    public virtual IEnumerator ClearMods()
    {
        while(playerscreen == screen.gameplay)
            yield return null; // Wait until no longer in gameplay; The player selected a song. ClearModIcons could have been called by BackroundMusicController prev
        ClearModIcons();
        proMode = false;
        tripleMode = false;
        userOffset = 0;
        yield break;
    }

    public virtual void ClearModIcons()
    {
        for(int i = 0; i < mods.Length; i++)
            mods[i].SetActive(false);
    }

    /// <summary>
    /// Free play, autoplay and the attract queue's autoplay always pass. Otherwise it refreshes
    /// creditsNeeded and coinsNeeded, then requires the song to be selectable at the player's level
    /// and InGameCredits to cover its credit cost, given its gold requirement and the login state.
    /// </summary>
    public virtual bool QueryCreditsMet()
    {
        bool metCredits;
        if(freePlay || autoplay || (SongSelect.instance != null && SongSelect.instance.attractQueueAutoplay))
            metCredits = true;
        else
        {
            CalcCreditsCoinsNeeded();
            metCredits = song.IsSelectable(GlobalVars.playerLevel);
            if(metCredits)
                metCredits = InGameCredits.HasEnoughCredits(song.GetCreditsRequired(), HelperMethods.Decrypt(song.requiresGold), HelperMethods.Decrypt(playerLogin));
        }
        return metCredits;
    }

    /// <summary>
    /// Same checks as QueryCreditsMet, but using the song's cached credit cost.
    /// </summary>
    public virtual bool QueryCreditsMetCached()
    {
        bool metCredits;
        if(freePlay || autoplay || (SongSelect.instance != null && SongSelect.instance.attractQueueAutoplay))
            metCredits = true;
        else
        {
            CalcCreditsCoinsNeededCached();
            metCredits = song.IsSelectable(GlobalVars.playerLevel);
            if(metCredits)
                metCredits = InGameCredits.HasEnoughCredits(song.GetCreditsRequiredCached(), HelperMethods.Decrypt(song.requiresGold), HelperMethods.Decrypt(playerLogin));
        }
        return metCredits;
    }

    /// <summary>
    /// Cached counterpart of CalcCreditsCoinsNeeded.
    /// </summary>
    public virtual void CalcCreditsCoinsNeededCached()
    {
        creditsNeeded = InGameCredits.GetCreditsNeeded(song.GetCreditsRequiredCached(), HelperMethods.Decrypt(song.requiresGold), HelperMethods.Decrypt(playerLogin));
        coinsNeeded = creditsNeeded * coinsPerCredit;
    }
    /// <summary>
    /// One-time conversion of counted coins into credits using creditsPerCoin / coinsPerCredit. It
    /// replaces the existing ArcadeCredits rather than adding to them, then subtracts the converted
    /// amount from the coin count. With both ratios at 1 and 3 coins, credits become 3 and coins
    /// become 0.
    /// </summary>
    public virtual void CoinCreditFix()
    {
        if(!fixApplied)
        {
            fixApplied = true;
            float ratio = instance.creditsPerCoin / instance.coinsPerCredit;
            InGameCredits.ArcadeCredits = (int)(coins * ratio);
            coins = (int)(coins - (InGameCredits.ArcadeCredits) * ratio);
            Debug.Log("applying fix: new ratio: " + instance.creditsPerCoin + "/" + instance.coinsPerCredit + " new arcade credits: " + InGameCredits.ArcadeCredits + " new coins: " + coins);
            if(coins < 0)
                coins = 0;
            CalcCreditsCoinsNeeded();
            UpdateCoinMenu();
            UpdateCounters();
        }
    }

    /// <summary>
    /// Converts the credit shortfall into coins: 2 credits needed at coinsPerCredit 2 gives 4
    /// coins.
    /// </summary>
    public virtual void CalcCreditsCoinsNeeded()
    {
        creditsNeeded = InGameCredits.GetCreditsNeeded(song.GetCreditsRequired(), HelperMethods.Decrypt(song.requiresGold), HelperMethods.Decrypt(playerLogin));
        coinsNeeded = creditsNeeded * coinsPerCredit;
    }

    /// <summary>
    /// Deducts the current song's credit cost, then restarts the bonus count and refreshes the coin
    /// panel, the counters and the coin slot state.
    /// </summary>
    public virtual IEnumerator AcceptCredit()
    {
        yield return StartCoroutine(InGameCredits.DeductCredits(song.GetCreditsRequired(), HelperMethods.Decrypt(song.requiresGold), this, false, false, song.GetUniqueName()));
        extraCreditCounter = 0;
        UpdateCoinMenu();
        UpdateCounters();
        CheckCoinDisable();
        yield break;
    }

    public virtual void EnterCoinFree()
    {
        EnterCoin(true);
    }

    /// <summary>
    /// Coin input is ignored in the service state.
    /// </summary>
    public virtual void EnterCoin()
    {
        if(playerstate == state.service)
            return;
        EnterCoin(false);
    }

    /// <summary>
    /// Takes back a paid coin that EnterCoin could not use; Model.Andamiro machines skip this. The
    /// counters are resynced afterwards.
    /// </summary>
    public virtual void ReturnCoin(bool freeCredit)
    {
        if(machineModel == Model.Andamiro)
            return;
        if(!freeCredit)
            coins--;
        UpdateInternalCoinCounts();
    }

    /// <summary>
    /// Resets InputOptions' verified coin and credit counts to the current values, clears its
    /// uncounted coins and reads a fresh hardware coin count.
    /// </summary>
    public virtual void UpdateInternalCoinCounts()
    {
        InputOptions.instance.lastCoinsVerified = coins;
        InputOptions.instance.lastCreditsVerified = InGameCredits.ArcadeCredits;
        InputOptions.instance.newCoinsUncounted = 0;
        InputOptions.instance.lastCoinCount = InputOptions.ue_NeonFMGetNumberOfCoins();
    }
    public virtual void CheckCoinDisable() { }
    public virtual void SetCoinDisable(bool disable) { }

    /// <summary>
    /// Zeroes coins, credits and extra credits and reopens the coin slot. Needs instance set.
    /// </summary>
    public static void ResetCoins()
    {
        InGameCredits.ArcadeCredits = 0;
        coins = 0;
        instance.extraCredits = 0;
        acceptingCoins = true;
        coinSlotWasDisabled = false;
    }

    /// <summary>
    /// Last retry for a coin log entry, made after delay seconds and keeping the original time. A
    /// failure here is only logged.
    /// </summary>
    public virtual IEnumerator DelayedCoinLog(System.DateTime logDate, float logValuePerCoin, float logCreditsToCoins, bool logFreeCredit, float delay)
    {
        yield return new WaitForSeconds(delay);
        if(!LogManager.AddCoinEntry(logDate, logValuePerCoin, logCreditsToCoins, logFreeCredit))
            Debug.Log("LogManager total log failure.");
        yield break;
    }

    /// <summary>
    /// Counts one coin or, when freeCredit is set, one free credit. A coin that arrives just after
    /// the slot was re-enabled only resyncs the counters and is not counted. Otherwise the coin is
    /// logged, paid coins are converted to credits in groups of coinsPerCredit, a bonus credit
    /// follows every creditExtra purchased credits, the creditMax cap is applied, and the coins and
    /// credits are saved.
    /// </summary>
    public virtual void EnterCoin(bool freeCredit)
    {
        CheckCoinDisable();
        if(acceptingCoins && coinSlotWasDisabled)
        {
            UpdateInternalCoinCounts();
            coinSlotWasDisabled = false;
            return;
        }
        // Credits-per-coin ratio written to the log: creditsPerCoin 1 over coinsPerCredit 2 is
        // 0.5.
        float temporaryarcadecreditsRatioNum = creditsPerCoin;
        float tempcreditsRatioDenom = coinsPerCredit;
        float tempCreditsToCoins = temporaryarcadecreditsRatioNum / tempcreditsRatioDenom;
        // Logging is tried twice at once, and then once more after 60 s.
        if(!LogManager.AddCoinEntry(System.DateTime.Now, valuePerCoin, tempCreditsToCoins, freeCredit))
            if(!LogManager.AddCoinEntry(System.DateTime.Now, valuePerCoin, tempCreditsToCoins, freeCredit))
                StartCoroutine(DelayedCoinLog(System.DateTime.Now, valuePerCoin, tempCreditsToCoins, freeCredit, 60f));
        FlagInactive(false);
        Fader.instance.CoinFlash();
        SoundManager.instance.PlaySFX(0, sfxclip.coin);

        if(playerscreen == screen.gameplay && RenderOptions.instance != null)
        {
            RenderOptions.instance.playerEnteredCoin = true;
        }

        if(coins < 0)
            coins = 0;

        if(!freeCredit)
            coins++;
        else
        {
            InGameCredits.ArcadeCredits++;
            extraCredits++;
        }

        // If one more conversion would pass creditMax, the coin is returned instead. With
        // creditMax 5, 5 credits and creditsPerCoin 1, the test 5 + 1 > 5 returns it.
        if(creditMax > 0 && InGameCredits.ArcadeCredits + creditsPerCoin > creditMax)
        {
            ReturnCoin(freeCredit);
        }
        else
        {
            // Trace with coinsPerCredit 2, creditsPerCoin 1 and creditExtra 3: coins 1 and 2 give
            // one credit and a counter of 1. By the sixth coin there are 3 credits and a counter
            // of 3, so the bonus loop adds a fourth credit and the counter returns to 0. Each
            // purchased credit also adds gracesPerCredit graces.
            while(coins >= coinsPerCredit && coinsPerCredit > 0)
            {
                coins -= coinsPerCredit;
                InGameCredits.ArcadeCredits += creditsPerCoin;
                extraCreditCounter += creditsPerCoin;
                gracesRemaining += (gracesPerCredit * creditsPerCoin);
            }
            while(creditExtra > 0 && (extraCreditCounter >= creditExtra))
            {
                InGameCredits.ArcadeCredits++;
                extraCredits++;
                gracesRemaining += (gracesPerCredit);
                extraCreditCounter -= creditExtra;
            }
        }

        // Free and bonus credits can still take the total past creditMax, so it is clamped here as
        // well.
        if(InGameCredits.ArcadeCredits > creditMax && creditMax > 0)
            InGameCredits.ArcadeCredits = creditMax;

        UpdateCoinMenu();
        UpdateCounters();
        CheckCoinDisable();

        // Saved at once, under the same keys SaveSettings uses.
        SaveData.SetInt("temp-coins", coins);
        SaveData.SetInt("temp-credits", InGameCredits.ArcadeCredits);
        SaveData.Save();

        // On song select, outside redemption, the select timer starts once the default credit cost
        // is available.
        if(playerscreen == screen.songselect
            && playerstate != state.redemption
            && SongSelect.instance != null
            && InGameCredits.HasDefaultCredits())
        {
            SongSelect.instance.CreditEnteredStartTimer();
        }
    }

    /// <summary>
    /// Plays the coin flash and sound without counting a coin; used after an unlock purchase.
    /// </summary>
    public virtual void PlayEnterCoinEffects()
    {
        Fader.instance.CoinFlash();
        SoundManager.instance.PlaySFX(0, sfxclip.coin);
    }

    /// <summary>
    /// Free play shows VIP in the gold field and leaves the silver field unchanged; otherwise both
    /// fields show InGameCredits balances. A negative coin count is raised to 0 first.
    /// </summary>
    public virtual void UpdateCounters()
    {
        if(coins < 0)
            coins = 0;
        if(freePlay)
            mobileGoldCredits.text = "VIP";
        else
        {
            mobileGoldCredits.text = InGameCredits.GoldCredits.ToString();
            mobileSilverCredits.text = InGameCredits.SilverCredits.ToString();
        }
    }

    /// <summary>
    /// Hides the coin menu panel, which is the parent of coinMenuText.
    /// </summary>
    public virtual void UpdateCoinMenu()
    {
        coinMenuText.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the player fields to the logged-out defaults, with playerUser and playerName set to
    /// defaultHighScoreName. Unlock info is refreshed only when a player id was set, so a reset
    /// with nobody logged in does not rebuild the song wheel.
    /// </summary>
    public virtual void ResetPlayerinfo()
    {
        bool refreshUnlocks = playerID != 0;
        playerID = 0;
        InGameCredits.CurrentPlayerID = playerID;
        attractWaitPreview = attractWaitPreviewLogout;
        playerAvatarCustom = false;
        // With playerAvatarCustom cleared, SetAvatar(null) only reassigns the sprite already held.
        StartCoroutine(SetAvatar(null));

        mobileLoginName.text = Lang.Str("serv_net_connecting");
        float newscale = Helpers.ScaleMultiple(mobileLoginName, 323, BoundsType.Constrain);
        mobileLoginName.transform.localScale = new Vector3(newscale, mobileLoginName.transform.localScale.y, mobileLoginName.transform.localScale.z);
        playerGamescoreText.text = Lang.Str("loading_default");
        playerUser = defaultHighScoreName;
        playerName = defaultHighScoreName;
        playerSongCount = 0;
        playerGameScore = 0;
        playerNoteScore = 0;
        playerLevel = 0;

        playerUnlockAll = false;
        UIMobilePurchaseWindow.SetWindow(HelperMethods.Decrypt(playerUnlockAll));

        playerNextBadge = 0;
        playerXPLastLevel = 0;
        playerXPNextLevel = 0;
        playerXPNextBadge = 0;

        playerBestScore = 0;
        playerBestPercent = 0;

        playerHasProScore = false;
        playerPrefersPro = false;

        if(refreshUnlocks)
            RefreshUnlockInfo(true);
    }

    /// <summary>
    /// Needs both instance and SongSelect.instance. Starts loading the next-unlock banner for the
    /// current level and refreshes the score unlocks, clearing them first when reset is set. It
    /// then reorders the song wheel in the song select state, or only recounts unlocks in other
    /// states.
    /// </summary>
    public virtual void RefreshUnlockInfo(bool reset)
    {
        if(instance != null && SongSelect.instance != null)
        {
            StartCoroutine(instance.SetUnlockBanner(playerLevel));
            instance.RefreshScoreUnlocks(reset);
            if(playerstate == state.songselect)
                SongSelect.instance.ResetOrderSongWheel();
            else SongSelect.instance.RefreshUnlockCounts();
        }
    }

    /// <summary>
    /// Sets prefixURL to a fixed scheme prefix, clears accessPath and caches the streaming assets
    /// path.
    /// </summary>
    public virtual void LoadScripts()
    {
        prefixURL = (ObscuredString)"jar:file://";
        accessPath = string.Empty;
        streamingAssetsPath = UnityEngine.Application.streamingAssetsPath;
    }


    /// <summary>
    /// The ranks become 1 to highScoreCount, which is 1 to 5 by default.
    /// </summary>
    public virtual void ResetHighScoreRanks()
    {
        for(int i = 0; i < highScoreCount; i++)
            highScoreRank[i] = i + 1;
    }

    public virtual void StartTimer()
    {
    }
    public virtual void IncrementTimer()
    {
    }
    public virtual void DecrementTimer()
    {
    }
    public virtual void IncrementTimer(float newTime)
    {
    }
    public virtual void ResetTimer(float newTime)
    {
    }
    public virtual void StopTimer()
    {
    }
    /// <summary>
    /// Each frame sets timerRemaining from timeFinal and unscaled time, so pausing with timeScale 0
    /// does not stop it, and shows whole seconds plus two hundredths. At 5 seconds or less the text
    /// turns red, and a tick plays whenever the whole-second text changes. After reaching zero it
    /// runs one more frame, then stops the timer and tells gameplay or song select that time is up.
    /// </summary>
    public virtual IEnumerator TimerCountdown()
    {
        string lastTimeText = null;
        for(; ; )
        {
            timerRemaining = timeFinal - PreciseTime.unscaledTime;
            if(timerRemaining < 0)
                timerRemaining = 0;

            timerTime.text = Mathf.FloorToInt((float)timerRemaining).ToString("F0");
            // 4.376 s left shows 4 with a hundredths value of 37.6, printed as 38. At 0.996 s the
            // value 99.6 rounds to 100, so it is reset to 0 to avoid a three-digit .100.
            timerMS = (float)((timerRemaining - Mathf.FloorToInt((float)timerRemaining)) * 100);
            if(Mathf.Round(timerMS) >= 100)
                timerMS = 0;
            timerTimeMS.text = "." + timerMS.ToString("00");
            if(timerRemaining <= 5)
            {
                timerTime.color = Color.red;
                timerTimeMS.color = Color.red;
                if(!string.Equals(lastTimeText, timerTime.text))
                    SoundManager.instance.PlaySFX(0, sfxclip.prizewheel, 0.5f, 1);
            }
            else
            {
                timerTime.color = Color.white;
                timerTimeMS.color = Color.white;
            }
            lastTimeText = timerTime.text;
            yield return null;
            if(timerRemaining <= 0)
                break;
        }
        timerRemaining = 0;
        StopTimer();
        if(playerscreen == screen.gameplay && RenderOptions.instance != null)
            RenderOptions.instance.EndTimer();
        else if(playerscreen == screen.songselect && SongSelect.instance != null)
            StartCoroutine(SongSelect.instance.EndTimer());

    }

    /// <summary>
    /// Snaps the timer back to its starting y, tweens it by 200 over 0.5 s and then deactivates it.
    /// Start records that starting y.
    /// </summary>
    public virtual IEnumerator HideTimer()
    {
        timer.localPosition = new Vector3(timer.localPosition.x, timerInitialPosition.y, timer.localPosition.z);
        StartCoroutine(Helpers.TweenObjectY(timer, 200, 0.5f, this));
        yield return new WaitForSeconds(0.5f);
        timer.gameObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// Hides the timer on each scene load.
    /// </summary>
    public virtual void OnLevelWasLoaded()
    {
        StopCoroutine("TimerCountdown");
        timer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Closes every mobile window, stamps timeOfLastUpdate on the first run and hides the loading
    /// and debug objects. It picks index 1 of each *Platforms array for the XP, medal and score
    /// texts before ResetPlayerinfo and SetXP write to them. timerInitialPosition is recorded while
    /// the timer is still at its scene position, for HideTimer to use.
    /// </summary>
    public virtual void Start()
    {
        PreciseTime.timeScale = 1f;
        closeButtonText.gameObject.SetActive(false);

        mobileLogoutWindow.gameObject.SetActive(false);
        mobileLoginWindow.gameObject.SetActive(false);

        mobileRegisterWindow.gameObject.SetActive(false);
        mobileSpecialRegisterWindow.gameObject.SetActive(false);
        HideLoginErrorPopup();

        if(!SaveData.HasKey("timeOfLastUpdate"))
        {
            System.DateTime now = System.DateTime.Now;
            // Local time as yyyy-MM-dd_HH-mm-ss, written only when the key is absent.
            string ds = now.ToString("yyyy-MM-dd_HH-mm-ss");
            SaveData.SetString("timeOfLastUpdate", ds);
            SaveData.Save();
        }

        playerLoginItems.SetActive(false);

        loadingObject[0].gameObject.SetActive(false);
        loadingObject[1].gameObject.SetActive(false);
        multiLoadingObject.SetActive(false);
        genericLoadingObject.SetActive(false);
        songLoadingObject.SetActive(false);

        xpText = xpTextPlatforms[1];
        medalImage = medalImagePlatforms[1];
        medalText = medalTextPlatforms[1];
        playerGamescoreText = playerGamescoreTextPlatforms[1];
        xpRemainingText = xpRemainingTextPlatforms[1];

        ResetMobileMenu();

        modsTrans.gameObject.SetActive(false);
        debugText.gameObject.SetActive(false);
        timer.gameObject.SetActive(false);
        timerInitialPosition = timer.localPosition;

        LoadScripts();
        ResetPlayerinfo();
        ResetHighScoreRanks();
        FlagInactive(false);
    }
    public virtual void LoadMobileDefaults()
    {
        LoadMobileDefaults(false);
    }

    /// <summary>
    /// Chooses timing offsets, and, unless offsetsOnly is set, quality defaults, by an exact match
    /// on SystemInfo.deviceModel, with a fallback for unlisted models. With offsetsOnly, only the
    /// three offsets change; otherwise the quality, debug, volume and coin settings are set as
    /// well. The audio offset is 0 for every model.
    /// </summary>
    public virtual void LoadMobileDefaults(bool offsetsOnly)
    {
        bool tempuse2dnotes = true;
        bool tempspinningnotes = false;
        bool tempnotephysics = false;
        bool tempcolorexplosions = false;
        bool templowquality = true;
        bool tempShowHitboxes = false;
        bool tempRecordFPS = false;
        float templaneflashalpha = 0.75f;
        NotesOnScreenLevel tempMaxNotesOnScreen = NotesOnScreenLevel.Low;
        int templodmin = 3;     //q1 (0 - highest) through q4 (3 - lowest)

        if(!offsetsOnly)
        {
            tempuse2dnotes = true;
            tempspinningnotes = false;
            tempnotephysics = false;
            tempcolorexplosions = false;
            templowquality = true;
            tempShowHitboxes = false;
            tempRecordFPS = false;
            templaneflashalpha = 0.75f;
            tempMaxNotesOnScreen = NotesOnScreenLevel.Low;
            templodmin = 3;     //q1 (0 - highest) through q4 (3 - lowest)
        }

        float tempinputoffset = inputOffset;
        float tempvideooffset = videoOffset;
        float tempaudiooffset = audioOffset;

        string deviceModel = SystemInfo.deviceModel;
        // Models not listed fall through to the default case, which uses the fallback offsets and
        // keeps the low-quality defaults set above.
        switch(deviceModel)
        {
            //Samsung Galaxy S III (Sprint).
            case "samsung SPH-L710":
                {
                    tempinputoffset = -0.4f;
                    tempvideooffset = 0.23f;
                    tempaudiooffset = 0;
                    if(!offsetsOnly)
                        tempspinningnotes = true;
                    break;
                }

            //Motorola XT1045.
            case "motorola XT1045":
                {
                    tempinputoffset = -0.413f;
                    tempvideooffset = 0.25f;
                    tempaudiooffset = 0;
                    if(!offsetsOnly)
                        tempspinningnotes = true;
                    break;
                }

            //Galaxy S6.
            case "samsung SAMSUNG-SM-G920A":
                {
                    tempinputoffset = -0.361f;
                    tempvideooffset = 0.19f;
                    tempaudiooffset = 0;
                    if(!offsetsOnly)
                        tempspinningnotes = true;
                    break;
                }

            //iPhone 4.
            case "iPhone3,3":
                {
                    tempinputoffset = -0.2137f;
                    tempvideooffset = 0.0503f;
                    tempaudiooffset = 0;
                    break;
                }

            //iPhone 4S. too laggy for most default settings.
            case "iPhone4,1":
                {
                    tempinputoffset = -0.2546f;
                    tempvideooffset = 0.1501f;
                    tempaudiooffset = 0;
                    break;
                }

            //iPhone 5. kind of laggy for default settings.
            case "iPhone5,2":
                {
                    tempinputoffset = -0.244f;
                    tempvideooffset = 0.14f;
                    tempaudiooffset = 0;
                    if(!offsetsOnly)
                    {
                        tempuse2dnotes = false;
                        tempspinningnotes = true;
                        tempnotephysics = false;
                        tempcolorexplosions = false;
                        templowquality = false;
                        tempMaxNotesOnScreen = NotesOnScreenLevel.Medium;
                        templodmin = 2;
                    }
                    break;
                }

            //iPhone 6s. maximum pro settings.
            case "iPhone8,1":
                {
                    tempinputoffset = -0.206f;
                    tempvideooffset = 0.1f;
                    tempaudiooffset = 0;
                    if(!offsetsOnly)
                    {
                        tempuse2dnotes = false;
                        tempspinningnotes = true;
                        tempnotephysics = true;
                        tempcolorexplosions = true;
                        templowquality = false;
                        tempMaxNotesOnScreen = NotesOnScreenLevel.High;
                        templodmin = 1;
                    }
                    break;
                }

            //iPad 2. too laggy for default settings.
            case "iPad2,4":
                {
                    tempinputoffset = -0.25f;
                    tempvideooffset = 0.0905f;
                    tempaudiooffset = 0;
                    break;
                }


            //Fallback for untested devices.

            default:
                {
                    tempinputoffset = -0.3556f;
                    tempvideooffset = 0.21167f;
                    tempaudiooffset = 0;
                    break;
                }

        }

        if(!offsetsOnly) // create default settings for mobile
        {
            use2dNotes = tempuse2dnotes;
            spinningNotes = tempspinningnotes;
            notePhysics = tempnotephysics;
            colorExplosions = tempcolorexplosions;
            lowQuality = templowquality;
            maxNotesOnScreen = tempMaxNotesOnScreen;
            laneFlashAlpha = templaneflashalpha;
            SetDebugTouchHitBoxes(tempShowHitboxes);
            debugRecordGameFPS = tempRecordFPS;
            lodMin = templodmin;

            volumeAttract = 1f;
            volume = 1f;
            // Mobile defaults: one coin per credit and full volume.
            coinsPerCredit = 1;
            valuePerCoin = .1f;
            lowerDifficultyOnDeath = false;
            autoOffset = true;
        }

        inputOffset = tempinputoffset;
        videoOffset = tempvideooffset;
        audioOffset = tempaudiooffset;
    }

    /// <summary>
    /// Resets the note speed to defaultNoteSpeed and turns off mini, triple and pro through SetMod,
    /// which also redraws the icons.
    /// </summary>
    public virtual void LoadDefaultUserOptions()
    {
        SongOptions.instance.speedNewMultiplier = defaultNoteSpeed;
        playerNoteSpeed = defaultNoteSpeed;
        SetMod(mod.mini, false);
        SetMod(mod.triple, false);
        SetMod(mod.pro, false);
    }

    /// <summary>
    /// Values fixed on mobile. LoadSettings applies them after reading SaveData, so they take
    /// precedence over stored values.
    /// </summary>
    public virtual void LoadMobileLockedSettings()
    {
        use3dWheel = false;
        changeNoteskins = true;
        noSkinChangeOnEasy = false;
        changeSpeeds = true;
        noSpeedChangeOnEasy = false;
        holdBackToQuit = true;
        timeToFreeCancel = 15;
        autoSpeedSetting = false;
        showHowToPlay = false;
        coinName = 5;
    }

    public virtual void LoadArcadeLockedSettings()
    {
        stereoAudio = true;
        use3dWheel = true;
        use2dNotes = false;
        laneFlashAlpha = 0.5f;
        maxNotesOnScreen = NotesOnScreenLevel.High;
        autoOffset = false;
    }

    /// <summary>
    /// Runs once a second from Awake, and a running countdown keeps timeInactive at 0. After
    /// timeAttract seconds the machine is flagged inactive and CheckUpdate runs, unless timerSelect
    /// is positive and the current song's credits are met. Because timeInactive keeps rising, both
    /// calls repeat every second after that. FlagInactive acts only on the first call, and
    /// CheckUpdate finds no prefs.txt once it has been applied.
    /// </summary>
    public virtual void IncreaseTimeInactive()
    {
        if(timerRemaining > 0)
        {
            timeInactive = 0;
            return;
        }
        timeInactive++;
        bool flagInactive = !(timerSelect > 0);
        if(!flagInactive)
            flagInactive = !instance.QueryCreditsMet();
        if(timeInactive >= timeAttract)
        {
            if(flagInactive)
            {
                SoundManager.instance.CheckVolume();
                FlagInactive(true);
                CheckUpdate();
            }
        }
    }

    /// <summary>
    /// Writes temp-inactive and rechecks the volume only when the state changes. Clearing the flag
    /// also restarts attractWaitElapsed on every call, so any activity delays attract.
    /// </summary>
    public static void FlagInactive(bool inactive)
    {
        if(inactive)
        {
            if(!machineInactive)
            {
                SaveData.SetInt("temp-inactive", 1);
                SoundManager.instance.CheckVolume();
            }
            machineInactive = true;
            return;
        }
        // inactive is false here
        if(machineInactive)
        {
            SaveData.SetInt("temp-inactive", 0);
            SoundManager.instance.CheckVolume();
        }
        attractWaitElapsed = 0;
        machineInactive = false;
    }

    public virtual void ConstantDebug()
    {
    }


    /// <summary>
    /// Builds six prize values, the five redemptionAmounts times redemptionMult followed by
    /// redemptionJackpot. Each prize gets a chance proportional to (s - rating) / prize, with skill
    /// ratings 1, 2, 3, 4, 4, 4. The scaling s is solved so that the expected tickets per spin, the
    /// sum of chance times prize, equals redemptionTickets: that sum reduces to (6s - 18) / D,
    /// where D is the normalizing sum.
    /// </summary>
    public virtual void CalculateProbabilities()
    {
        float redemptionRatePerSpin = redemptionTickets;
        float[] redemptionProbabilityPrizeAmounts = new float[6];
        for(int i = 0; i < redemptionAmounts.Length; i++)
            redemptionProbabilityPrizeAmounts[i] = redemptionAmounts[i] * redemptionMult;
        redemptionProbabilityPrizeAmounts[redemptionProbabilityPrizeAmounts.Length - 1] = redemptionJackpot;

        // With the defaults (tickets 5, mult 5, jackpot 1000) the prizes are 5, 10, 15, 25, 50 and
        // 1000. firstHalf is 18/5 - 0.844 = 2.756 and secondHalf is 6/5 - 0.4277, about 0.7723,
        // which give s of about 3.569. The first two chances then come to about 0.753 and 0.230.
        float[] arrSkillRatings = new float[] { 1, 2, 3, 4, 4, 4 };
        float sumSkillRatings = 0;

        for(int skillRatingLength = 0; skillRatingLength < arrSkillRatings.Length; skillRatingLength++)
            sumSkillRatings = sumSkillRatings + arrSkillRatings[skillRatingLength];

        double scalingFactor;
        scalingFactor = default(double);
        double firstHalfOfSolution;
        firstHalfOfSolution = default(double);
        double secondHalfOfSolution;
        secondHalfOfSolution = default(double);

        firstHalfOfSolution = sumSkillRatings;
        firstHalfOfSolution /= redemptionRatePerSpin;
        for(int i = 0; i < redemptionProbabilityPrizeAmounts.Length; i++)
            firstHalfOfSolution -= (arrSkillRatings[i] / redemptionProbabilityPrizeAmounts[i]);

        secondHalfOfSolution = redemptionProbabilityPrizeAmounts.Length;
        secondHalfOfSolution /= redemptionRatePerSpin;
        for(int i = 0; i < redemptionProbabilityPrizeAmounts.Length; i++)
            secondHalfOfSolution -= (1 / redemptionProbabilityPrizeAmounts[i]);

        // Requiring D = (6s - 18) / R, where R is redemptionTickets, and rearranging gives s =
        // (sum r / R - sum r/P) / (6/R - sum 1/P), which is this ratio.
        scalingFactor = firstHalfOfSolution / secondHalfOfSolution;

        //normalize so that the chances sum up to one
        double probabilityDenominator = 0;
        // probabilityDenominator is D. Dividing each term by it makes the six chances sum to 1.
        for(int i = 0; i < redemptionProbabilityPrizeAmounts.Length; i++)
            probabilityDenominator += (scalingFactor - arrSkillRatings[i]) / redemptionProbabilityPrizeAmounts[i];

        for(int i = 0; i < redemptionProbabilityPrizeAmounts.Length; i++)
        {
            redemptionChances[i] = (float)((scalingFactor - arrSkillRatings[i]) / (redemptionProbabilityPrizeAmounts[i] * probabilityDenominator));
        }
    }

    //You can call this directly if you want to stop and start the music
    public virtual IEnumerator RestartAudio()
    {
        // Stops every music player, polling once per frame until none is playing. It then drops
        // all clips and the song sample, unloads song-select data and unused assets, and collects
        // garbage before resetting AudioSettings with its current configuration. audioSystemReady
        // stays false for the whole sequence.
        audioSystemReady = false;
        bool waitingOnAudio = false;

        //Wait until all audio playing is stopped
        while(!waitingOnAudio)
        {
            int audioStopped = 0;
            for(int i = 0; i < SoundManager.instance.musicPlayer.Length; i++)
            {
                if(SoundManager.instance.musicPlayer[i].isPlaying)
                    SoundManager.instance.musicPlayer[i].Stop();
                else
                    audioStopped++;
            }

            if(audioStopped >= SoundManager.instance.musicPlayer.Length)
                waitingOnAudio = true;
            else
                yield return null;
        }

        //When all are stopped, clear all audiosources of clips
        for(int i = 0; i < SoundManager.instance.musicPlayer.Length; i++)
            SoundManager.instance.musicPlayer[i].clip = null;

        song.sample = null;

        SoundManager.instance.StopMusic(1, true);

        if((AssetLoader.instance != null))
            AssetLoader.instance.UnloadAllSongSelectionData(true);

        yield return  Resources.UnloadUnusedAssets();
        System.GC.Collect();

        //And actually do the restart
        AudioConfiguration newConfiguration = AudioSettings.GetConfiguration();

        // AudioSettings.Reset with the unchanged configuration restarts audio output, so the
        // volume is reapplied afterwards.
        AudioSettings.Reset(newConfiguration);
        SoundManager.instance.CheckVolume();

        audioSystemReady = true;
    }
    /// <summary>
    /// Toggles pause. Pausing sets timeScale to 0 and pauses the AudioListener at once, while
    /// unpausing starts the ResumeGame countdown. Presses during that countdown are ignored.
    /// </summary>
    public virtual void PauseGame()
    {
        if(resumingGame)
            return;
        if(!pauseState)
        {
            PreciseTime.timeScale = 0;
            AudioListener.pause = true;
            pauseState = true;
            mobilePauseIcons[0].SetActive(false);
            mobilePauseIcons[1].SetActive(true);
            mobilePauseText.SetActive(true);
        }
        else if(pauseState)
        {
            mobilePauseText.SetActive(false);
            StartCoroutine(ResumeGame());
        }
    }
    /// <summary>
    /// Counts 3, 2, 1 on unscaled time, since timeScale is 0 while paused, playing a tick as each
    /// digit appears, then restores time and audio. At 0.1 s the text is ceil(2.9) = 3, it becomes
    /// 2 at 1.1 s and 1 at 2.1 s. lastWholeDigit starts at 4 so that the first 3 counts as a new
    /// digit.
    /// </summary>
    public virtual IEnumerator ResumeGame()
    {
        resumingGame = true;
        mobilePauseIcons[0].SetActive(false);
        mobilePauseIcons[1].SetActive(false);
        float resumeStartTime = (float)PreciseTime.unscaledTime;
        int lastWholeDigit = 4;
        int pauseResumeTextInt = 3;
        while(PreciseTime.unscaledTime - resumeStartTime < 3f)
        {
            pauseResumeTextInt = Mathf.CeilToInt((float)(3f - ((PreciseTime.unscaledTime - resumeStartTime))));
            pauseResumeText[0].text = pauseResumeTextInt.ToString("F0");
            pauseResumeText[1].text = pauseResumeTextInt.ToString("F0");
            if(lastWholeDigit > pauseResumeTextInt && pauseResumeTextInt > 0)
            {
                pauseResumeText[0].gameObject.SetActive(true);
                pauseResumeText[1].gameObject.SetActive(true);
                SoundManager.instance.PlaySFX(1, sfxclip.prizewheel);
                lastWholeDigit = pauseResumeTextInt;
            }
            yield return null;
        }
        pauseResumeText[0].gameObject.SetActive(false);
        pauseResumeText[1].gameObject.SetActive(false);
        PreciseTime.timeScale = 1;
        AudioListener.pause = false;
        pauseState = false;
        mobilePauseIcons[0].SetActive(true);
        resumingGame = false;
    }

    /// <summary>
    /// Unpauses without a countdown. Does nothing when the game is not paused or while a countdown
    /// runs.
    /// </summary>
    public virtual void ResumeGameImmediate()
    {
        if(!pauseState || resumingGame)
            return;
        mobilePauseText.SetActive(false);
        mobilePauseIcons[0].SetActive(true);
        mobilePauseIcons[1].SetActive(false);
        pauseResumeText[0].gameObject.SetActive(false);
        pauseResumeText[1].gameObject.SetActive(false);
        PreciseTime.timeScale = 1;
        AudioListener.pause = false;
        pauseState = false;
        mobilePauseIcons[0].SetActive(true);
        resumingGame = false;
    }

    /// <summary>
    /// Pro mode gives 7 and beginner mode gives 1. Otherwise the displayed difficulty is compared
    /// with thresholds 2, 3 and 4: below thresholds[2] gives 2, below [3] gives 3, below [4] gives
    /// 4, and anything higher gives 5. With thresholds[2..4] of 5, 8 and 11, a displayed 9 gives 4.
    /// </summary>
    public static int GetDifficultyCategory()
    {
        return (Notefield.proMode == false ? (Notefield.beginnerMode == false ? Notefield.currentDifficultyDisplayed >= Notefield.instance.difficultyThresholds[2] ? Notefield.currentDifficultyDisplayed >= Notefield.instance.difficultyThresholds[3] ? Notefield.currentDifficultyDisplayed >= Notefield.instance.difficultyThresholds[4] ? 5 : 4 : 3 : 2 : 1) : 7);
    }

    public virtual void ShowLoadingScreen()
    {
        StartCoroutine(ShowLoadingScreen(LoadScreenType.Loading));
    }

    /// <summary>
    /// 37 of 120 songs shows 30.83% (37/120). A total of zero shows 0%, and the loaded count and
    /// percent are capped at the total and at 100%.
    /// </summary>
    public virtual void SetSongProgressDisplay(float songLoaded, float totalSongs)
    {
        float percentSongsLoaded = (totalSongs == 0 ? 0 : songLoaded / totalSongs);
        if(percentSongsLoaded > 1)
            percentSongsLoaded = 1;
        if(songLoaded > totalSongs)
            songLoaded = totalSongs;
        songProgressDisplay.text = string.Format(Lang.Str("loading_default") + progressFormat, percentSongsLoaded * 100, songLoaded, totalSongs);
    }

    /// <summary>
    /// Picks a random mascot screen from index 1 up, or index 0 when mascots are off, for both
    /// loading images. It shows the multiplayer object, or the generic and song progress objects,
    /// and switches to the coming-soon layout only when at least two upcoming songs exist. The
    /// images start loadScreenMoveDistance to the right, slide in over loadScreenMoveTime and shake
    /// by +40, -40, +20, -20, +5, -5, which sum to zero; the normal sequence takes 0.55 s.
    /// </summary>
    public virtual IEnumerator ShowLoadingScreen(LoadScreenType loadScreenType)
    {
        loadingScreenShowing = true;
        lastLoadScreenType = loadScreenType;

        if(!showMascots)
        {
            loadingObject[0].sprite = Assets.instance.loadingScreens[0];
            loadingObject[1].sprite = Assets.instance.loadingScreens[0];
        }
        else
        {
            int characterSelect;
            characterSelect = default(int);
            characterSelect = UnityEngine.Random.Range(1, Assets.instance.loadingScreens.Length); // skip Neon sprite, as that's the plane one.
            loadingObject[0].sprite = Assets.instance.loadingScreens[characterSelect];
            loadingObject[1].sprite = Assets.instance.loadingScreens[characterSelect];
        }

        // The normal distance and time are restored first so a previous coming-soon screen does
        // not carry over.
        loadScreenMoveDistance = loadScreenMoveDistanceNormal;
        loadScreenMoveTime = loadScreenMoveTimeNormal;
        comingSoonObject.SetActive(false);
        if(loadScreenType == LoadScreenType.Multiplayer)
            multiLoadingObject.SetActive(true);
        else
        {
            genericLoadingObject.SetActive(true);
            SetSongProgressDisplay(0, 0);
            songLoadingObject.SetActive(true);

            // Fewer than two upcoming songs fall back to the plain screen, and that fallback also
            // decides whether the coming-soon items run below.
            if(upcomingSongData == null || upcomingSongData.Count < 2)
                loadScreenType = LoadScreenType.Loading;
            if(loadScreenType == LoadScreenType.ComingSoon)
            {
                for(int i = 0; i < comingSoonItems.Length; i++)
                    comingSoonItems[i].gameObject.SetActive(false);
                comingSoonObject.SetActive(true);
                loadScreenMoveDistance = loadScreenMoveDistanceComingSoon;
                loadScreenMoveTime = loadScreenMoveTimeComingSoon;
            }
        }

        loadingObject[0].transform.localPosition = new Vector3(
                                                       loadScreenMoveDistance,
                                                       loadingObject[0].transform.localPosition.y,
                                                       loadingObject[0].transform.localPosition.z);
        loadingObject[1].transform.localPosition = new Vector3(
                                                       loadScreenMoveDistance,
                                                       loadingObject[1].transform.localPosition.y,
                                                       loadingObject[1].transform.localPosition.z);

        loadingObject[0].gameObject.SetActive(true);
        loadingObject[1].gameObject.SetActive(true);

        StartCoroutine(Helpers.TweenObjectX(loadingObject[0].transform, -loadScreenMoveDistance, loadScreenMoveTime, this));
        StartCoroutine(Helpers.TweenObjectX(loadingObject[1].transform, -loadScreenMoveDistance, loadScreenMoveTime, this));

        yield return new WaitForSeconds(loadScreenMoveTime);

        StartCoroutine(Helpers.TweenObjectX(loadingObject[0].transform, 40, 0.1f, this));
        StartCoroutine(Helpers.TweenObjectX(loadingObject[1].transform, 40, 0.1f, this));

        yield return new WaitForSeconds(0.1f);

        StartCoroutine(Helpers.TweenObjectX(loadingObject[0].transform, -40, 0.1f, this));
        StartCoroutine(Helpers.TweenObjectX(loadingObject[1].transform, -40, 0.1f, this));

        yield return new WaitForSeconds(0.1f);

        StartCoroutine(Helpers.TweenObjectX(loadingObject[0].transform, 20, 0.05f, this));
        StartCoroutine(Helpers.TweenObjectX(loadingObject[1].transform, 20, 0.05f, this));

        yield return new WaitForSeconds(0.05f);

        StartCoroutine(Helpers.TweenObjectX(loadingObject[0].transform, -20, 0.05f, this));
        StartCoroutine(Helpers.TweenObjectX(loadingObject[1].transform, -20, 0.05f, this));

        yield return new WaitForSeconds(0.05f);

        StartCoroutine(Helpers.TweenObjectX(loadingObject[0].transform, 5, 0.025f, this));
        StartCoroutine(Helpers.TweenObjectX(loadingObject[1].transform, 5, 0.025f, this));

        yield return new WaitForSeconds(0.025f);

        StartCoroutine(Helpers.TweenObjectX(loadingObject[0].transform, -5, 0.025f, this));
        StartCoroutine(Helpers.TweenObjectX(loadingObject[1].transform, -5, 0.025f, this));

        yield return new WaitForSeconds(0.025f);

        // The coming-soon items and the background pulse start only after the slide-in has
        // finished.
        if(loadScreenType == LoadScreenType.ComingSoon)
        {
            StartCoroutine(ShowComingSoonItems());
            StartCoroutine(PulseComingSoonBackground());
        }
        yield break;
    }

    public virtual IEnumerator SpinComingSoonLights()
    {
        for(; ; )
        {
            comingSoonLights.localRotation = new Quaternion(
                comingSoonLights.localRotation.x,
                comingSoonLights.localRotation.y,
                comingSoonLights.localRotation.z + 50,
                comingSoonLights.localRotation.w);
            while(comingSoonLights.localRotation.z >= 360)
                comingSoonLights.localRotation = new Quaternion(
                    comingSoonLights.localRotation.x,
                    comingSoonLights.localRotation.y,
                    comingSoonLights.localRotation.z - 360,
                    comingSoonLights.localRotation.w);
            yield return null;
        }
    }

    public virtual void LoadComingSoon()
    {
        for(int i = 0; i < comingSoonItems.Length && i < upcomingSongData.Count; i++)
        {
        }
    }
    /// <summary>
    /// For each slot with upcoming data, fills in the banner, genre, artist, title and date, using
    /// ??? or SOON where data is missing. It then stores the item's y, drops it 1800 below and
    /// activates it. After that, it raises one item per second with a 0.4 s tween.
    /// </summary>
    public virtual IEnumerator ShowComingSoonItems()
    {
        float jumpDistance = 1800f;
        comingSoonItemsInitialLocation = new float[comingSoonItems.Length];
        for(int i = 0; i < comingSoonItems.Length && i < upcomingSongData.Count; i++)
        {
            if(upcomingSongBanner != null && upcomingSongBanner.Count > i && upcomingSongBanner.Count > i &&
                upcomingSongBanner[i] != null)
                comingSoonBanners[i].texture = upcomingSongBanner[i];
            else
                comingSoonBanners[i].texture = unknownBanner;
            if(upcomingSongData != null && upcomingSongData.Count > i && upcomingSongData[i].Length > 3 &&
                upcomingSongData[i][3] != null)
                comingSoonGenres[i].text = upcomingSongData[i][3];
            else
                comingSoonGenres[i].text = "???";
            if(upcomingSongData != null && upcomingSongData.Count > i && upcomingSongData[i].Length > 7 &&
                upcomingSongData[i][7] != null)
                comingSoonArtists[i].text = upcomingSongData[i][7];
            else
                comingSoonArtists[i].text = "???";
            string titleString = null;
            // The title is field 5, with field 4 prefixed and field 6 appended when present, each
            // joined by a space.
            if(upcomingSongData != null && upcomingSongData.Count > i && upcomingSongData[i].Length > 5 &&
                upcomingSongData[i][5] != null)
            {
                titleString = upcomingSongData[i][5];
                if(upcomingSongData[i].Length > 4 && !string.IsNullOrEmpty(upcomingSongData[i][4]))
                    titleString = upcomingSongData[i][4] + " " + titleString;
                if(upcomingSongData[i].Length > 6 && !string.IsNullOrEmpty(upcomingSongData[i][6]))
                    titleString += " " + upcomingSongData[i][6];
            }
            else
                titleString = "???";
            comingSoonTitles[i].text = titleString;
            // Dates must be exactly yy-MM-dd, or ParseExact throws and ends the coroutine. A month
            // of 3 looks up serv_month03, and the day is printed without padding.
            if(upcomingSongData != null && upcomingSongData.Count > i && upcomingSongData[i].Length > 1 &&
                upcomingSongData[i][1] != null) // valid date
            {
                string dateFormat = "yy-MM-dd";
                DateTime dateTime = DateTime.ParseExact(upcomingSongData[i][1], dateFormat, null);
                string monthString = dateTime.Month.ToString("00");
                comingSoonDates[i].text = Lang.Str("serv_month" + monthString) + " " +
                    dateTime.Day.ToString();
            }
            else
                comingSoonDates[i].text = "SOON";
            // The original y is recorded before the drop so HideLoadingScreen can put the item
            // back.
            comingSoonItemsInitialLocation[i] = comingSoonItems[i].localPosition.y;
            comingSoonItems[i].localPosition = new Vector3(comingSoonItems[i].localPosition.x,
                comingSoonItems[i].localPosition.y - jumpDistance,
                comingSoonItems[i].localPosition.z);
            comingSoonItems[i].gameObject.SetActive(true);
        }

        for(int i = 0; i < comingSoonItems.Length && i < upcomingSongData.Count; i++)
        {
            yield return new WaitForSeconds(1f);
            yield return StartCoroutine(Helpers.TweenObjectY(comingSoonItems[i], jumpDistance, 0.4f, this));
        }
        yield break;
    }

    /// <summary>
    /// Each 0.46875 s cycle shrinks the background from 1.025 to 1 in x and y. At a time of 1.0 the
    /// cycle is 0.0625 s in, so t is about 0.133 and the scale about 1.0217. Runs until it is
    /// stopped.
    /// </summary>
    public virtual IEnumerator PulseComingSoonBackground()
    {
        float pulseRate = 1.5f / 3.2f; // same rate as pulsing text from leaderboard
        comingSoonBackground.localScale = Vector3.one;
        for(; ; )
        {
            double t = PreciseTime.time % pulseRate * (1f / pulseRate);
            float pulseLerp = Mathf.Lerp(1.025f, 1f, (float)t);
            comingSoonBackground.localScale = new Vector3(pulseLerp, comingSoonBackground.localScale.y, comingSoonBackground.localScale.z);
            comingSoonBackground.localScale = new Vector3(comingSoonBackground.localScale.x, pulseLerp, comingSoonBackground.localScale.z);
            yield return null;
        }
    }

    /// <summary>
    /// Requests an early end to the coming-soon wait. Ignored during the first 2 seconds after a
    /// level loads.
    /// </summary>
    public virtual void ForceHideLoadingScreen()
    {
        if(PreciseTime.timeSinceLevelLoad <= 2f)
            return;
        forceHideLoadingScreenRequest = true;
    }

    public virtual void HideLoadingScreenCRT()
    {
        StartCoroutine(HideLoadingScreen());
    }

    /// <summary>
    /// Runs one instance at a time. For a coming-soon screen it hides the progress objects and
    /// waits up to 5 s of unscaled time, ending early on any button press or a force request. It
    /// then slides the images out, clears their sprites, hides every loading object, stops the
    /// coming-soon coroutines, moves the items back to their recorded y and resets the flags.
    /// </summary>
    public virtual IEnumerator HideLoadingScreen()
    {
        if(hideLoadingScreenInProgress)
            yield break;
        hideLoadingScreenInProgress = true;
        if(lastLoadScreenType == LoadScreenType.ComingSoon)
        {
            multiLoadingObject.SetActive(false);
            genericLoadingObject.SetActive(false);
            songLoadingObject.SetActive(false);
            // wait another 5 seconds unless the user presses a button
            double extraLoadScreenWaitTime = 5f;
            double extraLoadScreenWaitTimeStart = PreciseTime.unscaledTime;

            while(PreciseTime.unscaledTime < extraLoadScreenWaitTimeStart + extraLoadScreenWaitTime)
            {
                if(InputOptions.instance.buttonsDownAny || forceHideLoadingScreenRequest)
                {
                    break;
                }
                yield return null;
            }
        }
        StartCoroutine(Helpers.TweenObjectX(loadingObject[0].transform, -loadScreenMoveDistance, loadScreenMoveTime, this));
        StartCoroutine(Helpers.TweenObjectX(loadingObject[1].transform, -loadScreenMoveDistance, loadScreenMoveTime, this));

        yield return new WaitForSeconds(loadScreenMoveTime);
        loadingObject[0].sprite = null;
        loadingObject[1].sprite = null;
        loadingObject[0].gameObject.SetActive(false);
        loadingObject[1].gameObject.SetActive(false);
        multiLoadingObject.SetActive(false);
        genericLoadingObject.SetActive(false);
        songLoadingObject.SetActive(false);
        comingSoonObject.SetActive(false);
        StopCoroutine("SpinComingSoonLights");
        StopCoroutine("ShowComingSoonItems");
        StopCoroutine("PulseComingSoonBackground");
        if(lastLoadScreenType == LoadScreenType.ComingSoon)
        {
            // Positions are restored only when a stored y exists for every item.
            if(comingSoonItems != null && comingSoonItemsInitialLocation != null && comingSoonItemsInitialLocation.Length == comingSoonItems.Length)
            {
                for(int csir = 0; csir < comingSoonItems.Length; csir++)
                {
                    comingSoonItems[csir].localPosition = new Vector3(
                    comingSoonItems[csir].localPosition.x,
                    comingSoonItemsInitialLocation[csir],
                    comingSoonItems[csir].localPosition.z);
                }
            }
        }
        loadingScreenShowing = false;
        hideLoadingScreenInProgress = false;
        forceHideLoadingScreenRequest = false;
        yield break;
    }

    /// <summary>
    /// While an ad credit is awaited, flashes the two confirmation images red and shakes them by
    /// +50, -100, +50, which returns them to their start, then gives both the upper image's
    /// original color. animatingCheckWaitingForConfirmation stops a second call from overlapping.
    /// </summary>
    public virtual IEnumerator CheckWaitingForConfirmationCoro()
    {
        if(AdController.waitingForAdCredit && !animatingCheckWaitingForConfirmation)
        {
            animatingCheckWaitingForConfirmation = true;
            SoundManager.instance.PlaySFX(1, sfxclip.prizewheel);
            UnityEngine.UI.Image wfcUp = AdController.instance.waitingForConfirmationUpper.GetComponent(typeof(UnityEngine.UI.Image)) as UnityEngine.UI.Image;
            UnityEngine.UI.Image wfcLo = AdController.instance.waitingForConfirmationLower.GetComponent(typeof(UnityEngine.UI.Image)) as UnityEngine.UI.Image;
            Color previousColor = wfcUp.color;
            wfcUp.color = Color.red;
            wfcLo.color = Color.red;
            StartCoroutine(Helpers.TweenObjectX(AdController.instance.waitingForConfirmationUpper.transform, 50, 0.01f, this));
            yield return StartCoroutine(Helpers.TweenObjectX(AdController.instance.waitingForConfirmationLower.transform, 50, 0.01f, this));
            StartCoroutine(Helpers.TweenObjectX(AdController.instance.waitingForConfirmationUpper.transform, -100, 0.02f, this));
            yield return StartCoroutine(Helpers.TweenObjectX(AdController.instance.waitingForConfirmationLower.transform, -100, 0.02f, this));
            StartCoroutine(Helpers.TweenObjectX(AdController.instance.waitingForConfirmationUpper.transform, 50, 0.01f, this));
            yield return StartCoroutine(Helpers.TweenObjectX(AdController.instance.waitingForConfirmationLower.transform, 50, 0.01f, this));
            wfcUp.color = previousColor;
            wfcLo.color = previousColor;
            animatingCheckWaitingForConfirmation = false;
        }
        yield break;
    }

    public virtual void CheckWaitingForConfirmation()
    {
        StartCoroutine(CheckWaitingForConfirmationCoro());
    }

    /// <summary>
    /// Shows the buy popup for unlocking all songs when the player is online, logged in, not yet
    /// unlocked and has no request running. AcceptUnlockUserRequest checks the same conditions
    /// again when the player confirms.
    /// </summary>
    public virtual void UnlockUserRequest()
    {
        if(online && HelperMethods.Decrypt(playerLogin) && !HelperMethods.Decrypt(playerUnlockAll) && !unlockRequestInProcess)
        {
            string costText = IAPController.unlockUserCost + " <sprite=18>";
            UIConfirmPopupController.Set(UIConfirmPopup.ConfirmType.MultiBuy,
                IAPController.unlockUserCost,
                Lang.Str("mob_unlock_buy"),
                costText,
                AcceptUnlockUserRequest,
                DeclineUnlockUserRequest);
            UIConfirmPopupController.Show(UIConfirmPopup.ConfirmType.MultiBuy);
        }
    }

    public virtual void DeclineUnlockUserRequest()
    {

    }

    public virtual void AcceptUnlockUserRequest()
    {
        if(online && HelperMethods.Decrypt(playerLogin) && !HelperMethods.Decrypt(playerUnlockAll) && !unlockRequestInProcess)
            StartCoroutine(HandleUnlockUserRequest());
    }

    /// <summary>
    /// Checks and deducts the unlock cost with the gold requirement set, then applies the unlock
    /// only if playerID is unchanged, so a logout or new login during the deduction abandons it.
    /// unlockRequestInProcess is cleared on every exit.
    /// </summary>
    public virtual IEnumerator HandleUnlockUserRequest()
    {
        int tempPlayerID = playerID;
        unlockRequestInProcess = true;
        if(!InGameCredits.HasEnoughCredits(IAPController.unlockUserCost, true, HelperMethods.Decrypt(playerLogin)))
        {
            UIConfirmPopupController.ShowInsufficientPopup();
            unlockRequestInProcess = false;
            yield break;
        }
        yield return StartCoroutine(InGameCredits.DeductCredits(IAPController.unlockUserCost, true, this, true, true, null));
        if(playerID != tempPlayerID)
        {
            unlockRequestInProcess = false;
            yield break;
        }
        playerUnlockAll = true;
        UIMobilePurchaseWindow.SetWindow(HelperMethods.Decrypt(playerUnlockAll));
        PlayEnterCoinEffects();
        UpdateCoinMenu();
        UpdateCounters();
        UIMobilePurchaseWindow.HideWindow();
        UISongPackWindow.HideWindow();
        if(SongSelect.instance != null)
            SongSelect.instance.ResetOrderSongWheel();
        unlockRequestInProcess = false;
    }

    /// <summary>
    /// Treats the level unlocks, sorted by level, followed by the score unlocks as one list, and
    /// fills item from entry index. With level unlocks at levels 5, 10 and 20, index 1 gives the
    /// level-10 unlock and index 4 the second score unlock. An index past both lists fills nothing.
    /// </summary>
    public virtual void PopulateUnlockItem(int index, UnlockItem item)
    {
        int scoreIndex = 0;
        if(index < songUnlocksByLevel.Count)
        {
            List<int> list = new List<int>(songUnlocksByLevel.Keys);
            list.Sort();
            for(int i = 0; i < list.Count; i++)
            {
                if(scoreIndex == index)
                    item.PopulateInfo(songUnlocksByLevel[list[i]]);
                scoreIndex++;
            }
        }
        else
            scoreIndex = songUnlocksByLevel.Count;
        if(scoreIndex <= index)
        {
            for(int i = 0; i < scoreUnlockConditions.Count; i++)
            {
                if(scoreIndex == index)
                    item.PopulateInfo(scoreUnlockConditions[i]);
                scoreIndex++;
            }
        }
    }

    /// <summary>
    /// Uses only the song's first unlock goal. With a title, a banner name and song select present,
    /// it waits for that song's selection data and caches its banner for GetScoreUnlockBanner.
    /// </summary>
    public virtual IEnumerator SetScoreUnlockBanner(SongInfo newSong)
    {
        string scoreUnlockTitle = newSong.unlockGoals.Count > 0 ?
            scoreUnlockConditions[newSong.unlockGoals[0]].unlockTitle : string.Empty;
        string scoreUnlockBannerName = newSong.unlockGoals.Count > 0 ?
            scoreUnlockConditions[newSong.unlockGoals[0]].unlockBannerName : string.Empty;
        if((SongSelect.instance != null) && !string.IsNullOrEmpty(scoreUnlockTitle) && !string.IsNullOrEmpty(scoreUnlockBannerName))
        {
            yield return StartCoroutine(AssetLoader.instance.WaitForSongSelectionDataToLoad(scoreUnlockTitle, instance.stereoAudio));
            scoreUnlockBanner = AssetLoader.instance.GetBannerImage(scoreUnlockTitle, scoreUnlockBannerName, instance.stereoAudio);
        }
    }

    public virtual Texture2D GetScoreUnlockBanner()
    {
        return (HelperMethods.Decrypt(playerUnlockAll) == true ? null : scoreUnlockBanner);
    }

    /// <summary>
    /// With reset, clears each unlocked flag before that condition recomputes it.
    /// </summary>
    public virtual void RefreshScoreUnlocks(bool reset)
    {
        for(int i = 0; i < scoreUnlockConditions.Count; i++)
        {
            if(reset)
                scoreUnlockConditions[i].unlocked = false;
            scoreUnlockConditions[i].RefreshUnlock();
        }
    }

    /// <summary>
    /// Returns the condition for the song's first unlock goal, or a blank condition built with 50
    /// and a clear requirement of 80 when there are no conditions or no goals.
    /// </summary>
    public virtual ScoreUnlockCondition GetScoreUnlockConditions(SongInfo newSong)
    {
        float clearRequirement = 80;
        if(scoreUnlockConditions.Count <= 0 || newSong.unlockGoals.Count <= 0)
            return new ScoreUnlockCondition(string.Empty, string.Empty, string.Empty, 50, (int)clearRequirement);
        else
            return scoreUnlockConditions[newSong.unlockGoals[0]];
    }

    /// <summary>
    /// Returns the new condition's index, which is the value PopulateUnlockGoals stores in
    /// SongInfo.unlockGoals.
    /// </summary>
    public virtual int AddUnlockCondition(ScoreUnlockCondition newCondition)
    {
        scoreUnlockConditions.Add(newCondition);
        newCondition.RefreshUnlock();
        return scoreUnlockConditions.Count - 1;
    }

    /// <summary>
    /// Clearing the conditions leaves any stored unlockGoals indexes stale until
    /// PopulateUnlockGoals runs again for each song.
    /// </summary>
    public virtual void ClearUnlocks()
    {
        scoreUnlockConditions.Clear();
        ClearUnlockCounts();
    }

    public virtual void ClearUnlockCounts()
    {
        songsLocked = 0;
        songsUnlocked = 0;
    }

    /// <summary>
    /// Rebuilds the song's goals as the indexes of every condition whose conditionTitle equals the
    /// song's unique name, in list order.
    /// </summary>
    public virtual void PopulateUnlockGoals(SongInfo newSong)
    {
        newSong.unlockGoals.Clear();
        string newSongUniqueName = newSong.GetUniqueName();
        for(int i = 0; i < scoreUnlockConditions.Count; i++)
            if(scoreUnlockConditions[i].conditionTitle == newSongUniqueName)
                newSong.unlockGoals.Add(i);
    }

    /// <summary>
    /// Keeps the last condition given for each level.
    /// </summary>
    public virtual void AddSongLevelUnlock(LevelUnlockCondition unlockCondition)
    {
        if(!songUnlocksByLevel.ContainsKey(unlockCondition.level))
            songUnlocksByLevel.Add(unlockCondition.level, unlockCondition);
        else
            songUnlocksByLevel[unlockCondition.level] = unlockCondition;
    }

    public virtual Texture2D GetNextUnlockBanner()
    {
        return (HelperMethods.Decrypt(playerUnlockAll) == true ? null : nextUnlockBanner);
    }

    /// <summary>
    /// Finds the lowest unlock level strictly above levelBeforeSongStart. With levels 5, 10 and 20,
    /// a player at level 10 gets 20 and one at level 25 gets -2; with no level unlocks the result
    /// stays -1. For a real level with a title and banner name, and with song select present, it
    /// records the name, waits for the song's data and caches its banner.
    /// </summary>
    public virtual IEnumerator SetUnlockBanner(int levelBeforeSongStart)
    {
        List<int> unlockLevels = new List<int>(songUnlocksByLevel.Keys);
        unlockLevels.Sort();
        nextUnlock = -1;
        for(int i = 0; i < unlockLevels.Count; i++)
            if(unlockLevels[i] > levelBeforeSongStart && nextUnlock == -1)
                nextUnlock = unlockLevels[i];
        if(nextUnlock == -1 && unlockLevels.Count > 0)
            nextUnlock = -2; // all unlockable songs are unlocked
        if(nextUnlock >= 0)
        {
            string nextUnlockTitle = songUnlocksByLevel[nextUnlock].title;
            string nextUnlockBannerName = songUnlocksByLevel[nextUnlock].bannerName;
            if((SongSelect.instance != null) && !string.IsNullOrEmpty(nextUnlockTitle) && !string.IsNullOrEmpty(nextUnlockBannerName))
            {
                nextUnlockName = nextUnlockTitle;
                yield return StartCoroutine(AssetLoader.instance.WaitForSongSelectionDataToLoad(nextUnlockTitle, instance.stereoAudio));
                nextUnlockBanner = AssetLoader.instance.GetBannerImage(nextUnlockTitle, nextUnlockBannerName, instance.stereoAudio);
            }
        }
    }

}

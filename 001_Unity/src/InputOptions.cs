/*
 * Reads arcade button input each frame from a native USB call, the Escape key and user key or axis
 * bindings, merges touch and swipe presses into the same per-button arrays, and turns that state
 * into tap edges, hold timers and a rolling log of recent taps. When a Gameplay Settings object
 * exists, lane taps and holds are matched to the nearest unhit note or hold in the Notefield lists
 * within a miss window and judged by CheckNoteActivation, which scores, displays and explodes
 * them; each live hit is recorded with its song time so replay mode can feed the same hits back
 * through the same path. Otherwise the same button state drives menu scrolling, back and enter,
 * and secret-code detection from the tap log. Update calls UpdateInputs (unless fixed input
 * detection is on), whose steps run in order because each reads arrays the previous one filled,
 * then the gameplay or menu handler, then the developer keys. Other code reaches the component
 * through the static instance and its public arrays.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;


[System.Serializable]


public class InputOptions : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several components exist, the last one to wake is the one other code sees.
    /// </summary>
    public static InputOptions instance;


    public static bool serviceButtonPressed;

    private static void ue_NeonFMGetButtons(float[] buttons, float[] pressure, float[] timeSincePress) { }
    private static void ue_NeonFMChangeCal(int buttonToCal, float calVal) { }
    public static int ue_NeonFMGetNumberOfCoins() { return 0; }


    

    /// <summary>
    /// Raw values written by the USB read; GetUSBInput copies them into neonButtons every frame.
    /// All sixteen-slot arrays here share one index per button: UpdateMenuButtons treats 0 to 4 as
    /// lanes, 6 and 7 as the up and down arrows, 8 as back and 9 as select.
    /// </summary>
    public float[] neonButtonsUSB = new float[16];
    /// <summary>
    /// Per-button time values from the USB read; HitGameplayButton shows the pressed button's value
    /// times 1000 in the note delay debug text.
    /// </summary>
    public float[] neonButtonsTime = new float[16];
    public float[] neonButtons = new float[16]; //the buttons array with the actual button values, updated each frame in the update loop
    /// <summary>
    /// A value of 1 here or in neonSwipeButtons forces neonButtons to 1 in DetectButtons, so touch
    /// input follows the same tap and hold path as physical buttons.
    /// </summary>
    public float[] neonTouchButtons = new float[16];
    /// <summary>
    /// Also read by CheckNoteActivation: a swipe with no touch that lands outside the good window
    /// is not judged in some cases.
    /// </summary>
    public float[] neonSwipeButtons = new float[16];
    /// <summary>
    /// Seconds each button has been held, grown in ParseButtons with unscaled delta time and reset
    /// to 0 on release, so the debug time-scale keys do not change it.
    /// </summary>
    public float[] neonButtonsHeld = new float[16];
    /// <summary>
    /// Filled only by the USB read.
    /// </summary>
    public float[] neonPressure = new float[16];
    /// <summary>
    /// Previous frame's merged value; DetectButtons needs a 0 here for a press to count as a new
    /// tap.
    /// </summary>
    public float[] neonButtonsLast = new float[16];

    /// <summary>
    /// 1 only on the frame a press is recognised as a tap, 0 otherwise.
    /// </summary>
    public float[] neonButtonsTap = new float[16];
    /// <summary>
    /// A 1 here forces a tap in DetectButtons regardless of the previous value or the tap rate, and
    /// is cleared as soon as that tap is taken.
    /// </summary>
    public float[] neonButtonsTouchTap = new float[16];
    /// <summary>
    /// Minimum seconds since a button's last tap before another press of it counts as a tap,
    /// compared against neonButtonsSince.
    /// </summary>
    public float neonTapRate = 0.12f;

    /// <summary>
    /// The ten most recent menu taps, newest at index 0; ClearButtonLog pushes -1 so a code
    /// sequence cannot match across a pause.
    /// </summary>
    public int[] neonButtonsLog = new int[10];

    /// <summary>
    /// Read only when Start schedules SlowUpdate, so changing it later does not change the repeat
    /// interval.
    /// </summary>
    public float slowUpdateRate = 0.1f;

    /// <summary>
    /// Lane ids of live gameplay hits in the order they happened, kept parallel to buttonLogTime;
    /// replay mode reads both from buttonLogNext onward. The 600 is only a starting capacity and
    /// the lists grow past it.
    /// </summary>
    System.Collections.Generic.List<int> buttonLogID = new System.Collections.Generic.List<int>(600);
    System.Collections.Generic.List<double> buttonLogTime = new System.Collections.Generic.List<double>(600);
    /// <summary>
    /// Index of the next recorded hit to replay; this file only advances it.
    /// </summary>
    public int buttonLogNext = 0;

    bool restartAudio;

    /// <summary>
    /// Overwritten by SetMaxMiss from the global setting each time input timing is set.
    /// </summary>
    public float maxMiss = .200f; //the maximum miss amount, in seconds, that note will be processed by pad activation. Any more than this isn't registered. Increase this for slower, accept-more-notes play, and decrease for fast, tough-miss play.
    public float maxMissHold = .5f; //the maximum miss amount, in seconds, that holds will be processed. Increase this for higher chance of hits, decrease for less.
    /// <summary>
    /// Picked by SetInputTiming from GlobalVars.hitWindowMult according to the displayed
    /// difficulty.
    /// </summary>
    public float hitWindowMult;//for easier/harder difficulties
    /// <summary>
    /// How far past the current play time HoldGameplayButton looks for a hold; small, so a held
    /// lane only picks up holds already at or just ahead of the hit time.
    /// </summary>
    public float holdNoteSeek = .01f;

    public float scoreMin = 1;
    public float scoreMax = 2;

    /// <summary>
    /// Both flags are recomputed by DetectButtons each frame; LateUpdate uses buttonsTapAny to
    /// reset inactivity and the code-log timer.
    /// </summary>
    public bool buttonsTapAny = false;
    public bool buttonsDownAny = false;

    /// <summary>
    /// Allocated with 16 entries in LoadScripts and null before it. On menus entries 6 to 9 are
    /// latches marking a button whose press was already reported; in gameplay the lane entries are
    /// true on the frame that lane taps.
    /// </summary>
    public bool[] buttonsDown;

    /// <summary>
    /// Latch for the select button in ManageOffset; true after the first frame of a press has been
    /// handled.
    /// </summary>
    public bool selectDown;

    public string[] buttonNames;
    public double[] buttonDownAt;

    /// <summary>
    /// The menu action for the current frame, reset to none at the start of every
    /// UpdateMenuButtons.
    /// </summary>
    public button buttonType;

    /// <summary>
    /// Seconds the back button has been held during gameplay, compared with holdQuitTime to abort
    /// the song.
    /// </summary>
    public float backHeldFor;

    /// <summary>
    /// Auto-repeat for menu scrolling: one step on the press, and once the arrow has been held
    /// scrollQuickSelectTime seconds a further step every scrollQuickSelectEach seconds. With 1 and
    /// 0.2, holding down for 2 seconds gives one step at once and roughly five more in the second
    /// second.
    /// </summary>
    public float scrollHeldFor;
    public float scrollQuickSelectTime = 1;
    public float scrollQuickSelectEach = .200f;
    public float scrollQuickSelectElapsed = 0;

    /// <summary>
    /// Seconds select has been held, grown in ChangeSpeeds; ManageOffset compares it with the
    /// gameplay hold time.
    /// </summary>
    public float selectDownTime;
    public bool changedNoteskin;

    /// <summary>
    /// arrowDownTime grows while exactly one arrow is held and flipDownTime while both are; the
    /// three booleans limit each press to one speed change or flip and are cleared only when both
    /// arrows are released.
    /// </summary>
    public float arrowDownTime;
    public float flipDownTime;
    public bool changedSpeedDown;
    public bool changedSpeedUp;
    public bool flippedSpeed;

    /// <summary>
    /// Counts up and down arrow taps; Update marks the song selected once it reaches 3.
    /// </summary>
    public int selectCounter;

    public bool showDifficulties = false;

    public float buttonTimeSinceLast = 0;

    float earlyNotePreference = .500f;
    /// <summary>
    /// Read by Update for its selected flag and by the debug offset keys for bpm and music offset.
    /// </summary>
    public SongInfo song;
    /// <summary>
    /// True when LoadScripts found a Gameplay Settings object in the scene.
    /// </summary>
    public bool gameMode;
    /// <summary>
    /// Update clears this once the level has run a second, so the first Update after a new level
    /// loads calls LoadScripts again and re-finds Gameplay Settings in that scene.
    /// </summary>
    public bool loadedScripts;

    public bool lastInputIsCoin;

    public bool coinIn;

    public static int coinAllow1;
    public static int coinAllow2;
    public static int ledActivity;

    public AsyncOperation loadAsync;

    /// <summary>
    /// Whether this is non-null decides each frame between gameplay handling and menu handling.
    /// </summary>
    GameObject gameplaySettings;

    public int lastCoinCount;
    public int newCoinsUncounted;

    public int lastCoinsVerified;
    public int lastCreditsVerified;

    /// <summary>
    /// Returned by the test coin count method; nothing in this class changes it.
    /// </summary>
    int testCoinsEntered;

    /// <summary>
    /// Per-lane fade state for five lanes; FlashLane starts a fade at laneAlphaStart and
    /// UpdateLaneFlashes lowers it to 0 over laneAlphaTime seconds.
    /// </summary>
    bool[] laneFlash = new bool[5];
    float[] laneAlpha = new float[5];

    float laneAlphaStart = .75f;
    float laneAlphaTime = .200f;

    /// <summary>
    /// Scratch state for the note and hold searches. The fields are shared by HitGameplayButton and
    /// HoldGameplayButton and reset at the start of each search, so they only hold meaning within
    /// one call.
    /// </summary>
    double checkUpTo;
    double checkUpToHold;
    int thisNote;
    int thisHold;

    bool noMoreNotes;
    bool noMoreHolds;
    bool terminateFromNote;

    int checkNextNote;
    int checkNextHold;

    int selectedNote;
    int selectedHold;
    float thisDiff = 0;
    float lastDiff = 0;
    float nextDiff = 0;
    float noteDiff = 0;
    float holdDiff = 0;
    /// <summary>
    /// Distance to the last hold that improved on the previous best, whether or not it was already
    /// hit; HitGameplayButton compares it with the note distance to choose between a note and a
    /// hold.
    /// </summary>
    float holdHitDiff = 0;

    bool validNote = false;
    bool validHold = false;

    /// <summary>
    /// Scratch for CheckNoteActivation: the chosen note's component, its time and the miss length
    /// for its kind, then its signed error in seconds, as a fraction of the miss length, and as a
    /// clamped fraction of the score window.
    /// </summary>
    Note noteCom;
    double noteArraySecsCNA;

    float missLength;
    float inaccuracy;
    float inaccuracyPercent;
    float inaccuracyScorePercent;

    /// <summary>
    /// Unscaled play time of the last hold judged as hit.
    /// </summary>
    double lastValidHoldAt;

    double timeValue;

    /// <summary>
    /// Denominator for the score percentage, set by SetInputTiming from the bad timing and the last
    /// hit window multiplier.
    /// </summary>
    public double scoreTimeWindow;    

    /// <summary>
    /// Button sequences in press order that GetSecretCodes checks against the tap log through
    /// CheckCode.
    /// </summary>
    int[] tripleCode = new int[] { 0, 0, 2, 2, 4, 4, 0, 2, 4 };
    int[] miniCode = new int[] { 0, 2, 1, 2, 3, 2, 4, 2 };
    int[] noThreeHitsCode = new int[] { 0, 1, 2, 0, 1, 2, 0, 1, 2 };
    int[] noTwoHitsCode = new int[] { 0, 1, 0, 1, 0, 4, 3, 4, 3, 4 };
    int[] unlockAllSongsCode = new int[] { 4, 4, 4, 4, 4 };

    /// <summary>
    /// Reused by CheckCode to hold the reversed sequence, avoiding a new list per check.
    /// </summary>
    List<int> flipcode = new List<int>(10);

    /// <summary>
    /// Running total of the debug offset nudges from the Delete and End keys, shown in their log
    /// messages.
    /// </summary>
    public double debugSecsElapsed;

    // Use this for initialization

    public void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Empties the recorded hit lists used for replay; the tap log and buttonLogNext are left as
    /// they are.
    /// </summary>
    public void ClearButtonLogs()
    {
        buttonLogID.Clear();
        buttonLogTime.Clear();
    }

    /// <summary>
    /// Resets per-scene input state: detects whether this is a gameplay scene, reallocates the
    /// button latches so none carry over, and recomputes the timing windows.
    /// </summary>
    public void LoadScripts()
    {
        gameplaySettings = GameObject.Find("Gameplay Settings");

        gameMode = false;

        if (gameplaySettings != null)
            gameMode = true;

        buttonsDown = new bool[16];
        buttonDownAt = new double[16];

        for (int i = 0; i < buttonsDown.Length; i++)
            buttonsDown[i] = false;

        loadedScripts = true;

        selectCounter = 0;

        // SetInputTiming reads Notefield.instance outside pro mode, so the notefield has to exist
        // by the time LoadScripts runs.
        SetInputTiming();
    }

    public void Start()
    {
        LoadScripts();

        // Starts SlowUpdate at once and repeats it every slowUpdateRate seconds for the life of
        // the component.
        InvokeRepeating("SlowUpdate", 0, slowUpdateRate);
    }

    /// <summary>
    /// Only writes the amount to the log.
    /// </summary>
    public static void AwardPrize(int prizeAmount)
    {
        Debug.Log("Awarding " + prizeAmount + " tickets.");
    }


    public int ue_NeonFMGetNumberOfCoinsTest()
    {
        return testCoinsEntered;
    }

    public void SlowUpdate()
    {


    }

    /// <summary>
    /// Adds input from the user's bindings: each non-empty setting with no key assigned is treated
    /// as an axis and read through ProcessAxis, otherwise the bound key is polled. Binding index i
    /// drives button i, and a match can only set the button to 1, so it adds to the USB and
    /// keyboard state rather than replacing it.
    /// </summary>
    public void GetCustomInput()
    {
        if (GlobalVars.instance.bluetoothController)
        {
            for (int i = 0; i < (GlobalVars.instance.bluetoothSettings).Length; i++)
            {
                if (string.IsNullOrEmpty(GlobalVars.instance.bluetoothSettings[i]))
                    continue;

                if (GlobalVars.instance.bluetoothKeys[i] == KeyCode.None)
                {
                    if (HelperMethods.ProcessAxis(GlobalVars.instance.bluetoothSettings[i]))
                        neonButtons[i] = 1;
                }
                else
                {
                    if (Input.GetKey(GlobalVars.instance.bluetoothKeys[i]))
                        neonButtons[i] = 1;
                }
            }
        }
    }

    /// <summary>
    /// Seconds since each button's last tap, grown every frame in DetectButtons and reset to 0 when
    /// a tap is taken; being static, it is shared by every instance.
    /// </summary>
    public static float[] neonButtonsSince = new float[16];
    public void GetUSBInput()
    {
        if (GlobalVars.usbEnabled)
            ue_NeonFMGetButtons(neonButtonsUSB, neonPressure, neonButtonsTime);
        // USB values are copied into neonButtons every frame even when USB is disabled. Keyboard
        // and custom input called after this can only set buttons, not clear them.
        for (int i = 0; i < neonButtonsUSB.Length; i++)
            neonButtons[i] = neonButtonsUSB[i];
    }

    public void SetTapRate(float targetBPM)
    {
        neonTapRate = .025f;
    }

    
    /// <summary>
    /// Turns merged button state into taps. A press is a tap when it is a touch tap, or when the
    /// button was up last frame and at least neonTapRate seconds have passed since its last tap.
    /// With 0.12 at 60 fps, a button tapped, released and pressed again six frames later has a
    /// since value near 0.10, so that press never taps: on later frames neonButtonsLast is already
    /// 1.
    /// </summary>
    public void DetectButtons()
    {
        buttonsDownAny = false;

        buttonsTapAny = false;

        for (int i = 0; i < neonButtonsTap.Length; i++)
        {
            // Touch and swipe are merged before the tap test and before neonButtonsLast is stored,
            // so they count for edges exactly like a physical press.
            if (neonTouchButtons[i] == 1 || neonSwipeButtons[i] == 1)
                neonButtons[i] = 1;

            if (neonButtons[i] == 1 || neonButtonsTouchTap[i] == 1)
            {
                // Any held button, not just a tap, restarts the attract-mode wait.
                GlobalVars.attractWaitElapsed = 0;

                buttonsDownAny = true;

                if (neonButtonsTouchTap[i] == 1 || (neonButtonsLast[i] == 0 && neonButtonsSince[i] >= neonTapRate))
                {
                    buttonsTapAny = true;

                    neonButtonsTap[i] = 1;
                    neonButtonsTouchTap[i] = 0;
                    neonButtonsSince[i] = 0;

                    // Only menu taps with a song select present reach the code log.
                    if (SongSelect.instance != null)
                        UpdateButtonLog(i);
                }
                else
                    neonButtonsTap[i] = 0;
            }
            else
                neonButtonsTap[i] = 0;

            // Advances for every button every frame, pressed or not, so the tap rate is measured
            // from the last tap rather than from the release.
            neonButtonsSince[i] += (float)PreciseTime.deltaTime;

            neonButtonsLast[i] = neonButtons[i];
        }
    }

    /// <summary>
    /// Feeds lane taps to the judging code. Live play judges each lane tap at the current play
    /// time, and HitGameplayButton records it. In replay it fires every recorded hit whose time has
    /// been reached, several in one frame if needed: with play time 10.05 and recorded times 10.00,
    /// 10.04 and 10.10 from index 0, the first two fire and buttonLogNext stops at 2.
    /// </summary>
    public void DetectGameplayButtons()
    {
        if (GlobalVars.calibrationMode || (gameplaySettings != null && GlobalVars.replay == false))
        {
            for (int i = 0; i < Notefield.notePanels; i++)
            {
                if (neonButtonsTap[i] == 1)
                {
                    HitGameplayButton(i);

                    buttonsDown[i] = true;

                    buttonTimeSinceLast = 0;
                }
                else
                    buttonsDown[i] = false;
            }
        }
        else if (gameplaySettings != null && GlobalVars.replay == true)
        {
            bool init = false;

            while (
                init == false
                && !(RenderOptions.instance.gameOver)
                && buttonLogNext < buttonLogTime.Count
                )
            {
                double playAtTime = RenderOptions.secondsElapsed;

                // Same formula HitGameplayButton uses when recording, so replayed times compare
                // directly with the recorded ones.
                playAtTime = RenderOptions.secondsElapsed + GlobalVars.instance.inputOffset + RenderOptions.instance.firstBeatInSeconds;

                if (GlobalVars.instance.autoOffset)
                {
                    playAtTime -= GlobalVars.instance.autoOffsetAmount;
                }

                // Until RenderOptions is ready the loop exits at once and entries wait for a later
                // frame.
                if (RenderOptions.instance.ready && playAtTime >= buttonLogTime[buttonLogNext])
                {
                    HitGameplayButton(buttonLogID[buttonLogNext], buttonLogTime[buttonLogNext]);

                    buttonLogNext++;
                }
                else
                {
                    init = true;
                }
            }
        }
    }

    /// <summary>
    /// Handles the select button in gameplay, which cycles the note skin. It acts only on a
    /// physical select press, outside replay, with autoplay off or its message hidden, and at most
    /// once per press because changedNoteskin stays set until ChangeSpeeds sees select released.
    /// </summary>
    public void ManageOffset()
    {
        if (GlobalVars.replay == false
            && (GlobalVars.autoplay == false || GlobalVars.instance.hideAutoplayMessage == true)
            && neonButtons[9] == 1 && changedNoteskin == false && neonTouchButtons[9] == 0)
        {
            // The first frame of a press passes the latch; after that only a press held longer
            // than the gameplay hold time does.
            if (selectDown == false || selectDownTime > GlobalVars.instance.gameplayButtonHoldTime)
            {
                selectDown = true;

                //Cycles the skin.
                if (gameplaySettings != null && GlobalVars.instance.changeNoteskins)
                {
                    if (Notefield.currentDifficultyDisplayed >= Notefield.instance.difficultyThresholds[2]
                        || GlobalVars.instance.noSkinChangeOnEasy == false)
                    {
                        // A quick press switches the skin only before one beat ahead of the first
                        // note; later in the song select has to be held for the hold time.
                        if (RenderOptions.beatsElapsed < Notefield.instance.firstNote - 1
                            || selectDownTime >= GlobalVars.instance.gameplayButtonHoldTime)
                        {
                            Assets.instance.SwitchSkin();

                            changedNoteskin = true;
                        }
                    }
                }
            }
        }
        else
            selectDown = false;
    }

    /// <summary>
    /// Pushing -1 puts a non-button entry at the front of the tap log, so no code can match until a
    /// full sequence is tapped again after it.
    /// </summary>
    public

        void ClearButtonLog()
    {
        UpdateButtonLog(-1);
    }

    /// <summary>
    /// The order matters: USB replaces the buttons, keyboard and custom bindings can only add to
    /// them, DetectButtons derives taps from the result, gameplay judging uses those taps, and
    /// ParseButtons updates hold timers and speed-change timers last.
    /// </summary>
    public void UpdateInputs()
    {
        GetUSBInput();

        GetKeyboardInput();

        GetCustomInput();

        DetectButtons();

        DetectGameplayButtons();

        ParseButtons();
    }

    // Update is called once per frame
    public

        void LateUpdate()
    {
        // Any tap, an active net game or a song-wheel drag restarts a two-second timer, so the tap
        // log is cleared two seconds after the last activity and the player is marked active.
        if (buttonsTapAny || GlobalVars.netGameCom != null || InputDragSongs.draggingSongwheel)
        {
            CancelInvoke("ClearButtonLog");
            Invoke("ClearButtonLog", 2f);

            GlobalVars.timeInactive = 0;

            GlobalVars.FlagInactive(false);
        }
    }

    /// <summary>
    /// Only acts on the gameplay screen: ends any speed transition at once and redraws the life
    /// meter and camera.
    /// </summary>
    public void RedrawStage()
    {
        if (GlobalVars.playerscreen == screen.gameplay)
        {
            RenderOptions.instance.noteSpeedChangeTimeRem = 0;

            GameplayGUI.instance.DrawLifeMeter();

            RenderOptions.instance.UpdateCamera();

            return;
        }
    }

    /// <summary>
    /// Runs each gameplay frame after input is read: skin cycling, note-speed changes from the
    /// arrows, back to cancel or quit, and hold judging for lanes kept down. The whole speed block
    /// is skipped after a flip until both arrows are released.
    /// </summary>
    public void UpdateGameplayButtons()
    {
        ManageOffset();

        buttonTimeSinceLast += (float)PreciseTime.deltaTime;

        if (GlobalVars.instance.changeSpeeds && flippedSpeed == false)
        {
            // Both arrows held for the hold time reverse the speed multiplier's sign and stop the
            // transition so the change shows at once.
            if (flipDownTime >= GlobalVars.instance.gameplayButtonHoldTime)
            {
                SongOptions.instance.speedNewMultiplier = SongOptions.instance.speedNewMultiplier * -1;

                RenderOptions.instance.noteSpeedChangeTimeRem = 0;

                GameplayGUI.instance.DrawLifeMeter();

                flippedSpeed = true;

                RenderOptions.instance.UpdateCamera();

                // Clears the single-arrow timer so the arrow still down after a flip does not
                // count as a long hold.
                arrowDownTime = 0;
            }
            else
            {
                if (Notefield.currentDifficultyDisplayed >= Notefield.instance.difficultyThresholds[2]
                    || GlobalVars.instance.noSpeedChangeOnEasy == false)
                {
                    // Single-arrow changes are allowed before one beat ahead of the first note, or
                    // mid-song only when the arrow is held for the hold time.
                    if (RenderOptions.beatsElapsed < Notefield.instance.firstNote - 1
                        || arrowDownTime >= GlobalVars.instance.gameplayButtonHoldTime)
                    {
                        float newSpeed = new float();
                        newSpeed = GlobalVars.instance.speedChangeAmount;

                        if (!GlobalVars.editMode)
                        {
                            if (neonButtonsTap[7] == 1 || (neonButtons[7] == 1 && arrowDownTime >= GlobalVars.instance.gameplayButtonHoldTime))
                            {
                                // Lowering is refused once multiplier divided by step reaches
                                // minus the maximum; with step 0.5 and maximum 8 the multiplier
                                // can go no lower than -4.
                                if (changedSpeedDown == false && !(SongOptions.instance.speedNewMultiplier * 1 / GlobalVars.instance.speedChangeAmount <= -GlobalVars.instance.maxNoteSpeed))
                                {
                                    newSpeed = GlobalVars.instance.speedChangeAmount;

                                    RenderOptions.instance.noteSpeedChangeTimeRem = RenderOptions.instance.noteSpeedChangeTime;

                                    SongOptions.instance.speedNewMultiplier = SongOptions.instance.speedNewMultiplier - newSpeed;

                                    // Zero speed is skipped: with step 0.5 and multiplier 0.5, one
                                    // press lands on 0 and is stepped again to -0.5, with the
                                    // camera updated at once instead of through a transition.
                                    if (SongOptions.instance.speedNewMultiplier == 0)
                                    {
                                        SongOptions.instance.speedNewMultiplier = SongOptions.instance.speedNewMultiplier - newSpeed;

                                        RenderOptions.instance.noteSpeedChangeTimeRem = 0;

                                        RenderOptions.instance.UpdateCamera();
                                    }

                                    GlobalVars.playerNoteSpeed = SongOptions.instance.speedNewMultiplier;

                                    GameplayGUI.instance.DrawLifeMeter();

                                    changedSpeedDown = true;
                                }
                            }
                            if (neonButtonsTap[6] == 1 || (neonButtons[6] == 1 && arrowDownTime >= GlobalVars.instance.gameplayButtonHoldTime))
                            {
                                // Raising mirrors lowering with the opposite limit, and also needs
                                // RenderOptions ready.
                                if (changedSpeedUp == false && !(SongOptions.instance.speedNewMultiplier * 1 / GlobalVars.instance.speedChangeAmount >= GlobalVars.instance.maxNoteSpeed) && RenderOptions.instance.ready)
                                {
                                    newSpeed = GlobalVars.instance.speedChangeAmount;

                                    RenderOptions.instance.noteSpeedChangeTimeRem = RenderOptions.instance.noteSpeedChangeTime;

                                    SongOptions.instance.speedNewMultiplier = SongOptions.instance.speedNewMultiplier + newSpeed;

                                    if (SongOptions.instance.speedNewMultiplier == 0)
                                    {
                                        SongOptions.instance.speedNewMultiplier = SongOptions.instance.speedNewMultiplier + newSpeed;

                                        RenderOptions.instance.noteSpeedChangeTimeRem = 0;

                                        RenderOptions.instance.UpdateCamera();
                                    }

                                    GlobalVars.playerNoteSpeed = SongOptions.instance.speedNewMultiplier;

                                    GameplayGUI.instance.DrawLifeMeter();

                                    changedSpeedUp = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        if (GlobalVars.replay == false)
        {
            if (neonButtons[8] == 1)
            {
                backHeldFor += (float)PreciseTime.deltaTime;

                // While a loading screen is shown and has had no input yet, back cancels it and
                // leaves the gameplay level; the button and timer are cleared so the same press
                // does not also start the hold-to-quit count.
                if (LoadingScreenController.instance != null && LoadingScreenController.instance.gameObject.activeSelf
                    && LoadingScreenController.instance.GetInputRecieved() == false)
                {
                    LoadingScreenController.instance.ForceCancelLoadingScreen();

                    neonButtons[8] = 0;

                    backHeldFor = 0;

                    StartCoroutine(RenderOptions.instance.ForceExitGameplayLevel());
                }
            }
            else
                backHeldFor = 0;

            // Holding back for holdQuitTime aborts the song when that option is on and the game is
            // not over.
            if (backHeldFor >= GlobalVars.instance.holdQuitTime && GlobalVars.instance.holdBackToQuit == true
                && RenderOptions.instance.gameOver == false)
            {
                backHeldFor = 0;

                RenderOptions.instance.Abort();
            }

            // Lanes held past their tap frame are passed to HoldGameplayButton every frame; the
            // tap frame itself is left to HitGameplayButton, which also considers holds.
            for (int i = 0; i < Notefield.notePanels; i++)
            {
                if (neonButtons[i] == 1
                    && neonButtonsTap[i] == 0
                    && neonButtonsTouchTap[i] == 0)
                {

                    double playAtTime_inner = RenderOptions.secondsElapsed + GlobalVars.instance.inputOffset + RenderOptions.instance.firstBeatInSeconds;

                    if (GlobalVars.instance.autoOffset)
                    {
                        playAtTime_inner -= GlobalVars.instance.autoOffsetAmount;

                    }
                    else
                        GlobalVars.instance.autoOffsetAmount = 0;


                    HoldGameplayButton(i, playAtTime_inner);
                }
            }
        }
    }

    /// <summary>
    /// Turns held buttons into one menu action per frame. A held lane 0 to 4 maps to enum value
    /// lane plus 1 on every frame it is down. The arrows, back and select then override it, but
    /// only on the frame their press is first seen, tracked by the buttonsDown latches, except for
    /// arrow auto-repeat.
    /// </summary>
    public void UpdateMenuButtons()
    {
        buttonType = button.none;

        for (int i = 0; i < 5; i++)
        {
            if (neonButtons[i] == 1)
            {
                buttonType = (button)i + 1;
                break;
            }
        }

        // Moving from one arrow to both fires the both-arrows action once, because one of the two
        // latches was still clear.
        if (neonButtons[6] == 1 && neonButtons[7] == 1)
        {
            if (buttonsDown[6] == false || buttonsDown[7] == false)
            {
                buttonsDown[6] = true;
                buttonsDown[7] = true;
                buttonsDown[8] = false;
                buttonsDown[9] = false;

                buttonType = button.botharrows;
            }
        }
        else if (neonButtons[6] == 1)
        {
            if (buttonsDown[6] == false)
            {
                buttonsDown[6] = true;
                buttonsDown[7] = false;
                buttonsDown[8] = false;
                buttonsDown[9] = false;

                buttonType = button.up;
            }
            else if (scrollHeldFor >= scrollQuickSelectTime)
            {
                scrollQuickSelectElapsed += (float)PreciseTime.deltaTime;

                if (scrollQuickSelectElapsed >= scrollQuickSelectEach)
                {
                    scrollQuickSelectElapsed = 0;

                    buttonType = button.up;
                }
            }
        }
        else if (neonButtons[7] == 1)
        {
            if (buttonsDown[7] == false)
            {
                buttonsDown[6] = false;
                buttonsDown[7] = true;
                buttonsDown[8] = false;
                buttonsDown[9] = false;

                buttonType = button.down;
            }
            else if (scrollHeldFor >= scrollQuickSelectTime)
            {
                scrollQuickSelectElapsed += (float)PreciseTime.deltaTime;

                if (scrollQuickSelectElapsed >= scrollQuickSelectEach)
                {
                    scrollQuickSelectElapsed = 0;

                    buttonType = button.down;
                }
            }
        }
        else if (neonButtons[8] == 1)
        {
            if (buttonsDown[8] == false)
            {
                buttonsDown[6] = false;
                buttonsDown[7] = false;
                buttonsDown[8] = true;
                buttonsDown[9] = false;

                buttonType = button.back;
            }
        }
        else if (neonButtons[9] == 1)
        {
            if (buttonsDown[9] == false)
            {
                buttonsDown[6] = false;
                buttonsDown[7] = false;
                buttonsDown[8] = false;
                buttonsDown[9] = true;

                buttonType = button.enter;
            }
        }
        else
        {
            // Releasing all of buttons 6 to 9 clears the latches and the repeat counter so the
            // next press reports at once.
            buttonsDown[6] = false;
            buttonsDown[7] = false;
            buttonsDown[8] = false;
            buttonsDown[9] = false;

            scrollQuickSelectElapsed = 0;
        }

        // Counts from whenever either arrow latch is set and restarts at zero once neither is, so
        // auto-repeat needs an unbroken hold.
        if (buttonsDown[6] || buttonsDown[7])
            scrollHeldFor += (float)PreciseTime.deltaTime;
        else
            scrollHeldFor = 0;
    }

    // Update is called once per frame

    public void Update()
    {
        // After a new level loads, timeSinceLevelLoad is below 1 and the flag is still false from
        // the previous level, so LoadScripts runs once; after one second the flag is cleared again
        // for the next load.
        if (PreciseTime.timeSinceLevelLoad >= 1)
            loadedScripts = false;
        else if (loadedScripts == false)
            LoadScripts();

        if (GlobalVars.instance.fixedInputDetection == false)
            UpdateInputs();

        UpdateLaneFlashes();

        // Three arrow taps counted by ParseButtons mark the current song selected.
        if (song.selected == false && selectCounter >= 3)
            song.selected = true;
        //The below code updates the "Neonbuttons" within the gameplay situation, hence the gameMode.
        if (gameplaySettings != null)
        {
            UpdateGameplayButtons();
        }
        else
        {
            UpdateMenuButtons();
            // Codes are entered on the menus, where DetectButtons fills the button log.
            GetSecretCodes();
        }
        // The developer keys (Shift/Ctrl combinations) are read in every scene.
        GetDebugKeys();
    }

    /// <summary>
    /// Judges a live lane tap at the current play time, in song seconds: elapsed seconds plus input
    /// offset plus first beat, minus the auto offset when enabled. With 12.000, 0.030, 0.500 and an
    /// auto offset of 0.010 it judges at 12.520. The tap is then added to the replay record with
    /// that same time.
    /// </summary>
    public void HitGameplayButton(int i)
    {
        if (RenderOptions.instance.noteDelayDebug.gameObject.activeSelf)
            RenderOptions.instance.noteDelayDebug.text = (neonButtonsTime[i] * 1000).ToString("F0");

        double playAtTime = RenderOptions.secondsElapsed;

        playAtTime = RenderOptions.secondsElapsed + GlobalVars.instance.inputOffset +

                                    RenderOptions.instance.firstBeatInSeconds;

        if (GlobalVars.instance.autoOffset)
        {
            playAtTime -= GlobalVars.instance.autoOffsetAmount;
        }
        else
            GlobalVars.instance.autoOffsetAmount = 0;

        HitGameplayButton(i, playAtTime);

        buttonLogID.Add(i);
        buttonLogTime.Add(playAtTime);
    }

    /// <summary>
    /// Fades each flashing lane's material alpha linearly from laneAlphaStart to 0 over
    /// laneAlphaTime seconds. With 0.75 and 0.2 at 60 fps each frame removes about 0.0625, so a
    /// flash lasts about twelve frames.
    /// </summary>
    public void UpdateLaneFlashes()
    {
        for (int i = 0; i < laneFlash.Length; i++)
        {
            if (laneFlash[i])
            {
                laneAlpha[i] -= (float)(laneAlphaStart * (PreciseTime.deltaTime / laneAlphaTime));

                if (laneAlpha[i] <= 0)
                {
                    laneFlash[i] = false;
                    laneAlpha[i] = 0;
                }


                // The fade keeps advancing even when a lane has no material, so the flag still
                // clears on time.
                if (Notefield.instance.laneDynamicMaterials[i] != null)
                {
                    Color updatedColorLaneFlash = Notefield.instance.laneDynamicMaterials[i].color;
                    updatedColorLaneFlash.a = laneAlpha[i];

                    Notefield.instance.laneDynamicMaterials[i].color = updatedColorLaneFlash;
                }
            }
        }
    }

    public void FlashLaneColor(int buttonType)
    {
        FlashLane(buttonType);
    }

    /// <summary>
    /// Restarts a lane's flash at the GUI's flash alpha and applies it at once. The lane index has
    /// to be within laneDynamicMaterials and below five, the size of laneFlash.
    /// </summary>
    public void FlashLane(int buttonType)
    {
        if (Notefield.instance.laneDynamicMaterials[buttonType] != null)
        {
            laneAlphaStart = GameplayGUI.instance.laneFlashAlpha;

            laneFlash[buttonType] = true;

            laneAlpha[buttonType] = laneAlphaStart;

            Color updatedColorLaneFlash = Notefield.instance.laneDynamicMaterials[buttonType].color;
            updatedColorLaneFlash.a = laneAlpha[buttonType];

            Notefield.instance.laneDynamicMaterials[buttonType].color = updatedColorLaneFlash;
        }
    }

    /// <summary>
    /// Clears the lane buttons so nothing carries into a later frame; non-lane buttons, touch taps
    /// and neonButtonsSince are left as they are.
    /// </summary>
    public void ClearGameplayButtons()
    {
        for (int i = 0; i < Notefield.notePanels; i++)
        {
            neonButtons[i] = 0;
            neonTouchButtons[i] = 0;

            neonButtonsHeld[i] = 0;

            neonButtonsTap[i] = 0;

            neonButtonsLast[i] = 0;

            buttonsDown[i] = false;
        }
    }

    /// <summary>
    /// Called each frame a lane is held. The receptor press and light flash always show, but
    /// judging is skipped after a pro-mode fail time and while respawning. It looks for the unhit
    /// hold on this lane nearest the hold time, up to holdNoteSeek ahead, and marks it hit if
    /// CheckNoteActivation accepts it.
    /// </summary>
    public void HoldGameplayButton(int buttonType, double playAt)
    {
        if (Evaluation.proFail == true && SoundManager.instance.musicPlayer[1].time >= Evaluation.proFailTime)
            return;

        if (Notefield.instance != null && Notefield.instance.receptorTransforms.Length - 1 >= buttonType && Notefield.instance.receptorTransforms[buttonType] != null)
        {
            //Recess and extend panel
            Vector3 updatedPosition = Notefield.instance.receptorTransforms[buttonType].position;
            updatedPosition.y = Notefield.instance.notePanelPosition[buttonType].y - RenderOptions.instance.receptorRecess + RenderOptions.instance.receptorPulseAmount;

            Notefield.instance.receptorTransforms[buttonType].position = updatedPosition;
        }

        Lights.instance.Flash(buttonType);

        if (GlobalVars.instance.colorExplosions)
            FlashLaneColor(buttonType);

        if (RenderOptions.instance.respawn == true)
            return;

        validHold = false;
        thisDiff = 0;
        lastDiff = 0;

        thisHold = Notefield.instance.nextHoldID;

        checkUpToHold = playAt + holdNoteSeek;

        thisDiff = 0;
        lastDiff = 0;

        int startHold;

        // Walks back from the next hold index to the first hold older than the miss window so late
        // holds are still found; indices past the end of the list are skipped. With a next index
        // of 10 and 8 holds, indices 10 to 8 are passed over and the test starts at 7.
        for (startHold = thisHold; startHold > 0; startHold--)
        {
            if (Notefield.holdInfo.Count - 1 < startHold) { continue; }

            if (Notefield.holdInfo[startHold].com.existOnSec < (playAt - maxMissHold))
            {
                break;
            }
        }

        checkNextHold = startHold;

        // Scans forward through holds on this lane in the current difficulty. The nearest unhit
        // hold becomes the candidate, a hit hold updates only holdHitDiff, and the scan stops at
        // the first hold farther away than the best so far, since the list is walked in time
        // order.
        for (; checkNextHold < Notefield.holdInfo.Count; checkNextHold++)
        {
            if (!(Notefield.holdInfo[checkNextHold].com.noteType == buttonType)) { continue; }
            if (!(Notefield.holdInfo[checkNextHold].com.appearsInDifficulty <= Notefield.currentDifficulty)) { continue; }

            if (Notefield.holdInfo[checkNextHold].com.existOnSec > checkUpToHold)
            {
                break;
            }

            thisDiff = (float)(System.Math.Abs(playAt - Notefield.holdInfo[checkNextHold].com.existOnSec));

            if (!validHold || !(thisDiff >= lastDiff))
            {
                if (!Notefield.holdInfo[checkNextHold].com.hit)
                {
                    validHold = true;
                    selectedHold = checkNextHold;
                    holdDiff = thisDiff;

                    lastDiff = thisDiff;
                }

                holdHitDiff = thisDiff;
            }
            else if (!(thisDiff < lastDiff))
            {
                break;
            }
        }

        if (validHold && CheckNoteActivation(noteform.hold, selectedHold, buttonType, playAt))
        {
            Notefield.holdInfo[selectedHold].com.hit = true;
        }

        holdDiff = 0;
    }

    /// <summary>
    /// Judges a lane tap against the nearest note within maxMiss and the nearest unhit hold within
    /// maxMissHold, each found as in HoldGameplayButton, then judges one of them. The note is
    /// judged when there is no hold or it is strictly closer than the last improving hold;
    /// otherwise the hold is, so ties go to the hold. With a note at 10.00, a hold at 10.03 and a
    /// tap at 10.02, the distances are 0.02 and 0.01 and the hold is judged.
    /// </summary>
    public void HitGameplayButton(int buttonType, double playAt)
    {
        if (Evaluation.proFail == true && SoundManager.instance.musicPlayer[1].time >= Evaluation.proFailTime)
            return;

        // -1 is the value ClearButtonLog puts in the tap log; it names no lane.
        if (buttonType == -1) return;

        if (Notefield.instance != null && Notefield.instance.receptorTransforms.Length - 1 >= buttonType && Notefield.instance.receptorTransforms[buttonType] != null)
        {
            //Recess and extend panel
            Vector3 updatedPosition = Notefield.instance.receptorTransforms[buttonType].position;
            updatedPosition.y = Notefield.instance.notePanelPosition[buttonType].y - RenderOptions.instance.receptorRecess + RenderOptions.instance.receptorPulseAmount;

            Notefield.instance.receptorTransforms[buttonType].position = updatedPosition;
        }

        Lights.instance.Flash(buttonType);

        if (GlobalVars.instance.colorExplosions)
            FlashLaneColor(buttonType);

        if (RenderOptions.instance.respawn == true)
            return;

        validNote = false;
        validHold = false;
        thisDiff = 0;
        lastDiff = 0;

        thisNote = Notefield.instance.nextNoteID;

        thisHold = Notefield.instance.nextHoldID;

        checkUpTo = playAt + maxMiss;
        checkUpToHold = playAt + maxMissHold;

        int startNote;

        for (startNote = thisNote; startNote > 0; startNote--)
        {
            // Once the last note has passed the hit line the next-note index is past the end of
            // the list; the walk steps back to the last note, which can still be judged late.
            if (Notefield.noteInfo.Count - 1 < startNote) { continue; }

            if (Notefield.noteInfo[startNote].com.existOnSec < (playAt - maxMiss))
            {
                break;
            }
        }

        // Unlike the hold scan, this one stops at the first note of any lane past the window
        // before filtering by lane.
        checkNextNote = startNote;

        for (; checkNextNote < Notefield.noteInfo.Count; checkNextNote++)
        {
            if (Notefield.noteInfo[checkNextNote].com.existOnSec > checkUpTo)
            {
                break;
            }

            if (!(Notefield.noteInfo[checkNextNote].com.noteType == buttonType)) { continue; }
            if (!(Notefield.noteInfo[checkNextNote].com.appearsInDifficulty <= Notefield.currentDifficulty)) { continue; }

            thisDiff = (float)(System.Math.Abs(playAt - Notefield.noteInfo[checkNextNote].com.existOnSec));

            // Keeps the closest note on this lane; the first note farther than the current best
            // ends the scan.
            if (!validNote || !(thisDiff >= lastDiff))
            {
                validNote = true;
                selectedNote = checkNextNote;
                noteDiff = thisDiff;

                lastDiff = thisDiff;
            }
            else if (!(thisDiff < lastDiff))
            {
                break;
            }
        }

        thisDiff = 0;
        lastDiff = 0;

        int startHold;

        for (startHold = thisHold; startHold > 0; startHold--)
        {
            if (Notefield.holdInfo.Count - 1 < startHold) { continue; }

            if (Notefield.holdInfo[startHold].com.existOnSec < (playAt - maxMissHold))
            {
                break;
            }
        }

        checkNextHold = startHold;

        for (; checkNextHold < Notefield.holdInfo.Count; checkNextHold++)
        {
            if (!(Notefield.holdInfo[checkNextHold].com.noteType == buttonType)) { continue; }
            if (!(Notefield.holdInfo[checkNextHold].com.appearsInDifficulty <= Notefield.currentDifficulty)) { continue; }

            if (Notefield.holdInfo[checkNextHold].com.existOnSec > checkUpToHold)
            {
                break;
            }

            thisDiff = (float)(System.Math.Abs(playAt - Notefield.holdInfo[checkNextHold].com.existOnSec));

            if (!validHold || !(thisDiff >= lastDiff))
            {
                if (!Notefield.holdInfo[checkNextHold].com.hit)
                {
                    validHold = true;
                    selectedHold = checkNextHold;
                    holdDiff = thisDiff;

                    lastDiff = thisDiff;
                }

                holdHitDiff = thisDiff;
            }
            else if (!(thisDiff < lastDiff))
            {
                break;
            }
        }

        if (validNote && (!validHold || !(noteDiff >= holdHitDiff)))
        {
            if (CheckNoteActivation(noteform.note, selectedNote, buttonType, playAt))
                Notefield.noteInfo[selectedNote].com.hit = true;
        }
        else if (validHold)
        {
            if (!validNote || !(holdDiff > noteDiff))
            {
                if (CheckNoteActivation(noteform.hold, selectedHold, buttonType, playAt))
                    Notefield.holdInfo[selectedHold].com.hit = true;
            }
        }

        noteDiff = 0;
        holdDiff = 0;
    }

    /// <summary>
    /// Judges one note or hold at the given time and returns true when it counted. It is rejected
    /// if already exploded, missed, disabled, a connector, a fail note, outside the difficulty or
    /// on another lane. It is also rejected when outside missLength times the outer window: with
    /// maxMiss 0.2 and an outer window of 0.9, only presses within ±0.18 s are judged.
    /// </summary>
    public bool CheckNoteActivation(noteform nf, int ni, int buttonID, double activateAt)
    {
        if (nf == noteform.note)
        {
            noteCom = Notefield.noteInfo[ni].com;
            noteArraySecsCNA = Notefield.noteInfo[ni].com.existOnSec;

            missLength = maxMiss;
        }
        else
        {
            noteCom = Notefield.holdInfo[ni].com;
            noteArraySecsCNA = Notefield.holdInfo[ni].com.existOnSec;

            missLength = maxMissHold;
        }

        if (!noteCom.exploded
        && !noteCom.holdConnector
        && !noteCom.notInDifficulty
        && !noteCom.missed
        && !noteCom.failNote
        && !noteCom.disabled
        && noteCom.noteType == buttonID)
        {
            inaccuracy = (float)(activateAt - noteArraySecsCNA);

            if (Mathf.Abs(inaccuracy) <= (Mathf.Abs(missLength * GlobalVars.instance.timingWindows[3])))
            {
                inaccuracyPercent = inaccuracy / missLength;

                // With a score window of 0.1 and a handicap of 0.2 the divisor is 0.125, so a
                // press 0.05 s late scores 0.4; anything beyond the divisor clamps to ±1.
                inaccuracyScorePercent = Mathf.Clamp((float)(inaccuracy / (scoreTimeWindow / (1 - GlobalVars.instance.globalHandicap))), -1f, 1f);

                if (nf == noteform.note)
                {
                    // Notes are graded in order: true perfect by absolute seconds, perfect by
                    // fraction of the miss length, early or late beyond the bad window, and good
                    // for everything between.
                    if (Mathf.Abs(inaccuracy) <= GlobalVars.instance.timingPerfectTrue)
                    {
                        if (!GlobalVars.editMode)
                        {
                            Evaluation.notesTruePerfect++;
                            noteCom.perfect = true;
                        }

                        if (GlobalVars.instance.proMode)
                            GameplayGUI.instance.ShowEvaluation(3, Mathf.Abs(inaccuracy)); // TP
                        else
                            GameplayGUI.instance.ShowEvaluation(0, Mathf.Abs(inaccuracy)); // P
                    }
                    else if (Mathf.Abs(inaccuracyPercent) <= missLength * GlobalVars.instance.timingWindows[0])
                    {
                        if (!GlobalVars.editMode)
                        {
                            Evaluation.notesPerfect++;
                            noteCom.perfect = true;
                        }

                        GameplayGUI.instance.ShowEvaluation(0, Mathf.Abs(inaccuracy)); // P
                    }
                    else if (Mathf.Abs(inaccuracyPercent) > missLength * GlobalVars.instance.timingWindows[2])
                    {
                        // A swipe with no touch that would land early or late is not judged and
                        // the note stays live, unless it is the note right after the last judged
                        // one or the last judgement is already more than the outer window in the
                        // past.
                        if (neonSwipeButtons[buttonID] == 1 && neonTouchButtons[buttonID] == 0
                            && ni != Notefield.lastNoteID + 1 && !(activateAt >= Notefield.lastNoteTiming + missLength * GlobalVars.instance.timingWindows[3]))
                            return false;

                        GameplayGUI.instance.ShowEvaluation(2, Mathf.Abs(inaccuracy)); // EL

                        // Early or late counts as a miss through NoteMissed, yet still goes on to
                        // score and update the last-note fields below.
                        if (!GlobalVars.editMode) {
                            noteCom.earlyLate = true;
                            Evaluation.notesEarlyLate++;
                            RenderOptions.instance.NoteMissed(noteform.note, noteCom);
                        }
                    }
                    else
                    {
                        GameplayGUI.instance.ShowEvaluation(1, Mathf.Abs(inaccuracy)); // GD

                        if (!GlobalVars.editMode)
                            Evaluation.notesGood++;
                    }

                    // These last-judged fields feed the swipe rule above on later calls.
                    Notefield.lastNoteID = ni;
                    Notefield.lastNoteButtonID = buttonID;
                    Notefield.lastNoteTiming = activateAt;

                    if (Track.instance != null)
                        Track.instance.Hit(inaccuracyPercent);

                    if (!GlobalVars.editMode) {
                        Evaluation.instance.Score(inaccuracyPercent, inaccuracyScorePercent, false, false);

                        Evaluation.instance.AddAccuracy(inaccuracy);

                        if(GlobalVars.instance.autoOffset)
                            Evaluation.instance.CalculateAccuracyDuringGame(activateAt);
                    }

                    // The needle shows the error as a fraction of the outer window, clamped to ±1.
                    GameplayGUI.instance.MoveNeedle(Mathf.Clamp(inaccuracy 
                        / (missLength * GlobalVars.instance.timingWindows[3]), -1f, 1f));

                    if (!GlobalVars.editMode)
                        RenderOptions.instance.Hit(noteform.note, ni, inaccuracy, inaccuracyScorePercent);

                }
                else if (nf == noteform.hold)
                {
                    // A hold is accepted only if its signed fraction is within the bad window, so
                    // a late press outside it is not counted, while any early press that passed
                    // the outer check is accepted. It then scores as if timed exactly.
                    if (!(inaccuracyPercent <= missLength * GlobalVars.instance.timingWindows[2]))
                        return false;


                    timeValue = PreciseTime.time;

                    if (Track.instance != null)
                        Track.instance.Hit(0);

                    if (!GlobalVars.editMode)
                        Evaluation.instance.Score(0, 0, true, false);

                    lastValidHoldAt = timeValue;

                    if (!GlobalVars.editMode)
                        RenderOptions.instance.Hit(noteform.hold, ni, 0, 1);
                }

                // In edit mode the note is not marked hit or exploded, so it can be judged again.
                if (!GlobalVars.editMode) {
                    noteCom.hit = true;

                    RenderOptions.instance.ExplodeReceptor(nf, buttonID);
                }

                if (nf != noteform.connector)
                {
                    if (Evaluation.maxCombo < Evaluation.combo)
                    {
                        Evaluation.maxCombo = Evaluation.combo;
                    }

                    GameplayGUI.instance.newCombo = true;
                }

                if (!GlobalVars.editMode)
                    noteCom.AnimateExplosion(true);

                return true;

            }
        }

        return false;
    }

    /// <summary>
    /// Chooses the hit window multiplier from the highest difficulty threshold the displayed
    /// difficulty reaches; pro mode uses the last multiplier. With thresholds 0, 5 and 10 and
    /// difficulty 7, entry 1 is used. If no threshold is reached the previous multiplier stays. The
    /// perfect window and the score window use the last multiplier on every difficulty.
    /// </summary>
    public void SetInputTiming()
    {
        if (GlobalVars.instance.proMode == false)
        {
            for (int i = Notefield.instance.difficultyThresholds.Length - 1; i >= 0; i--)
            {
                if (Notefield.currentDifficultyDisplayed >= Notefield.instance.difficultyThresholds[i])
                {
                    hitWindowMult = GlobalVars.instance.hitWindowMult[i];
                    break;
                }
            }
        }
        else
            hitWindowMult = GlobalVars.instance.hitWindowMult[GlobalVars.instance.hitWindowMult.Length - 1];

        GlobalVars.instance.timingWindows[0] = GlobalVars.instance.timingPerfect * GlobalVars.instance.hitWindowMult[GlobalVars.instance.hitWindowMult.Length - 1];
        GlobalVars.instance.timingWindows[1] = GlobalVars.instance.timingGood * hitWindowMult;
        GlobalVars.instance.timingWindows[2] = GlobalVars.instance.timingBad * hitWindowMult;
        GlobalVars.instance.timingWindows[3] = GlobalVars.instance.timingMiss * hitWindowMult;
        // The last window is the miss length in seconds scaled by the outer window factor.
        GlobalVars.instance.timingWindows[4] = GlobalVars.instance.maxMiss * GlobalVars.instance.timingWindows[3];

        scoreTimeWindow = GlobalVars.instance.timingBad * GlobalVars.instance.hitWindowMult[GlobalVars.instance.hitWindowMult.Length - 1];

        SetMaxMiss();
    }

    /// <summary>
    /// Widens the miss window by the mobile handicap: 0.2 with a handicap of 0.2 becomes 0.25.
    /// Holds share the same window.
    /// </summary>
    public void SetMaxMiss()
    {
        maxMiss = GlobalVars.instance.maxMiss;

        maxMiss = maxMiss / (1 - GlobalVars.instance.mobileWindowHandicap);
        maxMissHold = maxMiss;
    }

    /// <summary>
    /// The held-time timers run for every button each frame, but the speed and select timers in
    /// ChangeSpeeds only advance when a RenderOptions instance exists.
    /// </summary>
    public void ParseButtons()
    {
        for (int i = 0; i < neonButtons.Length; i++)
        {
            if (neonButtons[i] == 0)
                neonButtonsHeld[i] = 0;
            else
                neonButtonsHeld[i] += (float)PreciseTime.unscaledDeltaTime;
        }

        if (neonButtonsTap[6] == 1 || neonButtonsTap[7] == 1)
            selectCounter++;

        if (RenderOptions.instance == null)
            return;

        ChangeSpeeds();
    }

    /// <summary>
    /// From song select, unless controls are locked, switches to the service state and loads its
    /// scenes; during redemption it instead cancels any spins due and leaves redemption.
    /// </summary>
    public void LoadServiceMenu()
    {
        if (GlobalVars.playerstate == state.songselect && !SongSelect.instance.controlLock)
        {
            GlobalVars.ChangeState(state.service);

            LoadServiceLevel();
        }

        else if (GlobalVars.playerstate == state.redemption)
        {
            GlobalVars.redemptionSpinsDue = 0;

            SongSelect.instance.HideRedemptionBox();

            StartCoroutine(SongSelect.instance.QuitRedemption());
        }
    }

    /// <summary>
    /// Each matching code toggles its mod. A match clears the log through CheckCode, so the codes
    /// checked after it in the same frame cannot match, and the same taps cannot toggle it back.
    /// </summary>
    public void GetSecretCodes()
    {
        if (CheckCode(tripleCode))
        {
            GlobalVars.instance.ToggleMod(mod.triple);
        }

        if (CheckCode(miniCode))
        {
            GlobalVars.instance.ToggleMod(mod.mini);
        }

        if (CheckCode(noThreeHitsCode))
        {
            GlobalVars.instance.ToggleMod(mod.noThreeHits);
        }

        if (CheckCode(noTwoHitsCode))
        {
            GlobalVars.instance.ToggleMod(mod.noTwoHits);
        }

        if (CheckCode(unlockAllSongsCode))
        {
            GlobalVars.instance.ToggleMod(mod.unlockAllSongs);
        }
    }

    /// <summary>
    /// The log holds the newest tap first, so the code is reversed before comparing it element by
    /// element from the front. For a code 0, 2, 1 the log must start 1, 2, 0, meaning the player
    /// tapped 0 then 2 then 1 last; older entries beyond the code's length are ignored. A match
    /// plays the code sound and clears the log.
    /// </summary>
    public bool CheckCode(int[] codeinput)
    {
        flipcode.Clear();

        for (int i = 0; i < codeinput.Length; i++)
            flipcode.Add(codeinput[codeinput.Length - 1 - i]);

        for (int i = 0; i < codeinput.Length; i++)
        {
            if (i >= neonButtonsLog.Length || neonButtonsLog[i] != flipcode[i])
                return false;
        }

        SoundManager.instance.PlaySFX(1, sfxclip.codeentry);

        ClearButtonLog();

        return true;
    }

    public void LoadServiceLevel()
    {
        SceneManager.LoadScene((int)stageclip.editmenu);
        SceneManager.LoadScene((int)stageclip.service);
    }

    /// <summary>
    /// Shifts every entry one place older, drops the oldest of the ten, and puts the new entry at
    /// index 0.
    /// </summary>
    public void UpdateButtonLog(int newInput)
    {
        for (int i = neonButtonsLog.Length - 2; i >= 0; i--)
        {
            neonButtonsLog[i + 1] = neonButtonsLog[i];
        }

        neonButtonsLog[0] = newInput;
    }

    public void GetKeyboardInput()
    {
        // Escape sets the back button in addition to whatever the USB read wrote to it.
        if (Input.GetKey(KeyCode.Escape))
            neonButtons[8] = 1;
    }

    /// <summary>
    /// Both arrows grow only the flip timer and one arrow only the single-arrow timer, so moving
    /// between the two keeps each timer's total. Releasing both clears the timers and the
    /// one-change-per-press latches used by UpdateGameplayButtons.
    /// </summary>
    public void ChangeSpeeds()
    {
        if (neonButtons[6] == 1 && neonButtons[7] == 1)
        {
            flipDownTime = flipDownTime + (float)PreciseTime.deltaTime;
        }
        else if (neonButtons[6] == 1 || neonButtons[7] == 1)
        {
            arrowDownTime = arrowDownTime + (float)PreciseTime.deltaTime;
        }
        else
        {

            arrowDownTime = 0;
            flipDownTime = 0;
            changedSpeedUp = false;
            changedSpeedDown = false;
            flippedSpeed = false;
        }

        if (neonButtons[9] == 1)//press down button (hold to change noteskin)
        {
            selectDownTime = selectDownTime + (float)PreciseTime.deltaTime;
        }
        else
        {
            // Releasing select allows the next press to switch the skin again.
            selectDownTime = 0;

            changedNoteskin = false;
        }
    }

    /// <summary>
    /// Developer keys read every frame. In edit mode, P and the arrows pause, step and change
    /// quantization; Left Shift with Left Control, Left Shift alone, and Left Control alone each
    /// have their own key sets; and in the service scene Shift with a number key changes one entry
    /// of a per-channel setting.
    /// </summary>
    public void GetDebugKeys()
    {
        bool toggle = true;

        double timeRaw;
        double timeSamp;

        if (GlobalVars.editMode)
        {
            timeRaw = RenderOptions.timeSamples;
            timeSamp = RenderOptions.timeSamples;

            if (Input.GetKeyDown(KeyCode.P))
            {
                SoundManager.instance.EditPauseResume();
            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                // Converts the play position to beats, steps back one quantize unit and converts
                // back to samples. At 48000 samples with 24000 per beat and a step of 0.25 beats
                // it moves to 42000.
                timeSamp = ((timeRaw / (double)RenderOptions.beatSamples - 1 * ((double)RenderOptions.quantizeTo[RenderOptions.quantizeSelection])) * (double)RenderOptions.beatSamples);

                SoundManager.instance.musicPlayer[1].timeSamples = (int)timeSamp;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                timeSamp = ((timeRaw / (double)RenderOptions.beatSamples + 1 * ((double)RenderOptions.quantizeTo[RenderOptions.quantizeSelection])) * (double)RenderOptions.beatSamples);

                SoundManager.instance.musicPlayer[1].timeSamples = (int)timeSamp;
            }


            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                RenderOptions.quantizeSelection = Mathf.Clamp(RenderOptions.quantizeSelection - 1, 0, RenderOptions.quantizeTo.Length - 1);

                Debug.Log("Quantized to: " + RenderOptions.quantizeTo[RenderOptions.quantizeSelection]);
            }

            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                RenderOptions.quantizeSelection = Mathf.Clamp(RenderOptions.quantizeSelection + 1, 0, RenderOptions.quantizeTo.Length - 1);

                Debug.Log("Quantized to: " + RenderOptions.quantizeTo[RenderOptions.quantizeSelection]);
            }

            // Adds the jump just made to the edit offset; with no arrow pressed the difference is
            // zero.
            RenderOptions.instance.editOffset = RenderOptions.instance.editOffset + (timeSamp - timeRaw);
        }

        if (Input.GetKey(KeyCode.LeftShift))
        {
            if (Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKeyDown(KeyCode.D))
                {
                    GlobalVars.DebugPlayerData();
                }

                if (Input.GetKeyDown(KeyCode.U))
                {
                    // XOR with true flips the flag; the same pattern toggles the other switches
                    // below.
                    GlobalVars.instance.imperfectAutoplayTiming = GlobalVars.instance.imperfectAutoplayTiming ^ toggle;
                }

                if (Input.GetKeyDown(KeyCode.H))
                {
                    GlobalVars.instance.hideAutoplayMessage = GlobalVars.instance.hideAutoplayMessage ^ toggle;
                }

                if (Input.GetKeyDown(KeyCode.Q))
                {
                    if (RenderOptions.instance != null)
                        StartCoroutine(RenderOptions.instance.GameOver());
                }

                // Switches between the two known machine models and only logs when the model is
                // neither.
                if (Input.GetKeyDown(KeyCode.M))
                {
                    if (GlobalVars.instance.machineModel == Model.Andamiro)
                    {
                        GlobalVars.instance.machineModel = Model.Unite;

                        Debug.Log("New machine model: Unit-e");
                    }
                    else if (GlobalVars.instance.machineModel == Model.Unite)
                    {
                        GlobalVars.instance.machineModel = Model.Andamiro;

                        Debug.Log("New machine model: Andamiro");
                    }
                    else
                        Debug.Log("Current machine model is not Unit-e or Andamiro (" + GlobalVars.instance.machineModel + "); cannot switch.");
                }

                if (Input.GetKeyDown(KeyCode.Delete))
                {
                    if (RenderOptions.instance != null && song != null)
                    {
                        // Moves the clock back 10 ms in seconds and in beats; at 120 bpm that is
                        // 0.02 beats.
                        RenderOptions.beatsElapsed -= .01f * (song.bpm / 60f);

                        RenderOptions.secondsElapsed -= .01f;

                        debugSecsElapsed -= .01f;

                        Debug.Log("Debug offset adjustment (-0.010): " + debugSecsElapsed + " | New offset: " + (song.musicOffset + debugSecsElapsed));
                    }
                }

                if (Input.GetKeyDown(KeyCode.End))
                {
                    if (RenderOptions.instance != null && song != null)
                    {
                        RenderOptions.beatsElapsed += .01f * (song.bpm / 60f);

                        RenderOptions.secondsElapsed += .01f;

                        debugSecsElapsed += .01f;

                        Debug.Log("Debug offset adjustment (+0.010): " + debugSecsElapsed + " | New offset: " + (song.musicOffset + debugSecsElapsed));
                    }
                }

                if (Input.GetKeyDown(KeyCode.E))
                {
                    if (RenderOptions.instance != null && song != null)
                    {
                        // Turning edit mode on also turns on autoplay with exact timing and no
                        // autoplay message.
                        GlobalVars.editMode = GlobalVars.editMode ^ toggle;

                        Debug.Log("Edit mode: " + GlobalVars.editMode);

                        if (GlobalVars.editMode == true)
                        {
                            GlobalVars.instance.imperfectAutoplayTiming = false;
                            GlobalVars.instance.hideAutoplayMessage = true;
                            GlobalVars.autoplay = true;
                        }
                    }
                }
            }
            else
            {
                if (Input.GetKeyDown(KeyCode.A))
                {
                    InGameCredits.ArcadeCredits = 0;
                }


                if (Input.GetKeyDown(KeyCode.Q))
                {
                    Debug.Log("Test message");
                }

                if (Input.GetKeyDown(KeyCode.L))
                {
                    GlobalVars.instance.particlesEnabled = GlobalVars.instance.particlesEnabled ^ toggle;
                }

                if (Input.GetKeyDown(KeyCode.O))
                {
                    GlobalVars.instance.bounceCombo = GlobalVars.instance.bounceCombo ^ toggle;
                }

                if (Input.GetKeyDown(KeyCode.V))
                {
                    GlobalVars.instance.showVideos = GlobalVars.instance.showVideos ^ toggle; //video on|off
                }

                if (Input.GetKeyDown(KeyCode.F))
                {
                    GlobalVars.instance.fixedInputDetection = GlobalVars.instance.fixedInputDetection ^ toggle;
                }

                if (Input.GetKeyDown(KeyCode.N))
                {
                    RenderOptions.instance.noteDelayDebug.gameObject.SetActive(!RenderOptions.instance.noteDelayDebug.gameObject.activeSelf);
                }

                if (Input.GetKeyDown(KeyCode.Space))
                {
                    GlobalVars.instance.altKeyboard = GlobalVars.instance.altKeyboard ^ toggle;
                }

                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    Application.Quit();
                }

                if (Input.GetKeyDown("="))
                {
                    showDifficulties = showDifficulties ^ toggle;
                }

                if (Input.GetKeyDown("-"))
                {
                    RenderOptions.instance.LowerDifficulty(false);

                    Debug.Log("New difficulty: " + Notefield.currentDifficulty);
                }

                if (Input.GetKeyDown(KeyCode.U))
                {
                    GlobalVars.autoplay = !GlobalVars.autoplay;
                }

                if (Input.GetKeyDown(KeyCode.K))
                {
                    GlobalVars.instance.redemptionRoulette = true;

                    GlobalVars.instance.CalculateProbabilities();

                    GlobalVars.redemptionSpinsDue = 2;
                }

                if (Input.GetKeyDown(KeyCode.T))
                {
                    SoundManager.instance.musicPlayer[0].time = 30;
                }

                if (Input.GetKeyDown(KeyCode.P))
                {
                    ShowFPS.instance.ToggleRecording();
                }

                if (Input.GetKeyDown(KeyCode.W))
                {
                    GlobalVars.instance.redemptionRoulette = false;

                    GlobalVars.instance.redemptionPrizeDue = 10;
                }
            }
        }
        else if (Input.GetKey(KeyCode.LeftControl)) // Debug Keys associated with CTRL-prefixed keypresses
        {
            if (Input.GetKeyDown(KeyCode.Keypad0))
            {
                // -1 leaves the frame rate to the platform default.
                Application.targetFrameRate = -1;
            }

            if (Input.GetKeyDown(KeyCode.Keypad1))
            {
                Application.targetFrameRate = 50;
            }

            if (Input.GetKeyDown(KeyCode.Keypad2))
            {
                Application.targetFrameRate = 59;
            }

            if (Input.GetKeyDown(KeyCode.Keypad3))
            {
                Application.targetFrameRate = 60;
            }

            if (Input.GetKeyDown(KeyCode.Keypad4))
            {
                GlobalVars.instance.noteMoveMethod = moveMethod.smoothdelta;
            }

            if (Input.GetKeyDown(KeyCode.Keypad5))
            {
                GlobalVars.instance.noteMoveMethod = moveMethod.fixedtime;
            }

            if (Input.GetKeyDown(KeyCode.Keypad6))
            {
                GlobalVars.instance.noteMoveMethod = moveMethod.absolutetime;
            }

            if (Input.GetKeyDown(KeyCode.KeypadDivide))
            {
                QualitySettings.vSyncCount = 0;
            }

            if (Input.GetKeyDown(KeyCode.KeypadMultiply))
            {
                QualitySettings.vSyncCount = 1;
            }

            if (Input.GetKeyDown(KeyCode.LeftBracket))
            {
                // Halves the time scale and sets every audio source's pitch to the new scale so
                // audio keeps pace with the slowed clock.
                PreciseTime.timeScale /= 2;

                AudioSource[] tAS = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];

                for (int tAV = 0, tAT = tAS.Length; tAV < tAT; ++tAV)
                    tAS[tAV].pitch = PreciseTime.timeScale; // For slower motion if needed.
            }

            if (Input.GetKeyDown(KeyCode.RightBracket))
            {
                PreciseTime.timeScale *= 2;

                AudioSource[] tAS = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];

                for (int tAV = 0, tAT = tAS.Length; tAV < tAT; ++tAV)

                    tAS[tAV].pitch = PreciseTime.timeScale; // For slower motion if needed.
            }

            if (Input.GetKeyDown(KeyCode.Delete))
            {
                if (RenderOptions.instance != null && song != null)
                {
                    RenderOptions.beatsElapsed -= .001f * (song.bpm / 60f);

                    RenderOptions.secondsElapsed -= .001f;

                    // The 1 ms nudges also move the video offset the opposite way so video stays
                    // aligned with the shifted clock.
                    GlobalVars.instance.videoOffset += .001f;

                    debugSecsElapsed -= .001f;

                    Debug.Log("Debug offset adjustment (-0.001): " + debugSecsElapsed + " | New offset: " + (song.musicOffset + debugSecsElapsed));
                }
            }

            if (Input.GetKeyDown(KeyCode.End))
            {
                if (RenderOptions.instance != null && song != null)
                {
                    RenderOptions.beatsElapsed += .001f * (song.bpm / 60f);

                    RenderOptions.secondsElapsed += .001f;

                    GlobalVars.instance.videoOffset -= .001f;

                    debugSecsElapsed += .001f;

                    Debug.Log("Debug offset adjustment (+0.001): " + debugSecsElapsed + " | New offset: " + (song.musicOffset + debugSecsElapsed));
                }
            }
        }

        // Control with Shift and a number in the service scene resets that entry to 0, then
        // returns so the Shift-only block below does not also increment it in the same frame.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift))
        {
            if (SceneManager.GetActiveScene().buildIndex == (int)stageclip.service)
            {
                if (Input.GetKeyDown(KeyCode.Alpha1))
                    GlobalVars.manuFlipRGB[0] = 0;
                else if (Input.GetKeyDown(KeyCode.Alpha2))
                    GlobalVars.manuFlipRGB[1] = 0;
                else if (Input.GetKeyDown(KeyCode.Alpha3))
                    GlobalVars.manuFlipRGB[2] = 0;
                else if (Input.GetKeyDown(KeyCode.Alpha4))
                    GlobalVars.manuFlipRGB[3] = 0;
                else if (Input.GetKeyDown(KeyCode.Alpha5))
                    GlobalVars.manuFlipRGB[4] = 0;
                else if (Input.GetKeyDown(KeyCode.Alpha6))
                    GlobalVars.manuFlipRGB[5] = 0;
                else if (Input.GetKeyDown(KeyCode.Alpha7))
                    GlobalVars.manuFlipRGB[6] = 0;
                else if (Input.GetKeyDown(KeyCode.Alpha8))
                    GlobalVars.manuFlipRGB[7] = 0;

                return;
            }
        }

        if (Input.GetKey(KeyCode.LeftShift))
        {

            if (SceneManager.GetActiveScene().buildIndex == (int)stageclip.service)
            {
                if (Input.GetKeyDown(KeyCode.Alpha1))
                    GlobalVars.manuFlipRGB[0]++;
                else if (Input.GetKeyDown(KeyCode.Alpha2))
                    GlobalVars.manuFlipRGB[1]++;
                else if (Input.GetKeyDown(KeyCode.Alpha3))
                    GlobalVars.manuFlipRGB[2]++;
                else if (Input.GetKeyDown(KeyCode.Alpha4))
                    GlobalVars.manuFlipRGB[3]++;
                else if (Input.GetKeyDown(KeyCode.Alpha5))
                    GlobalVars.manuFlipRGB[4]++;
                else if (Input.GetKeyDown(KeyCode.Alpha6))
                    GlobalVars.manuFlipRGB[5]++;
                else if (Input.GetKeyDown(KeyCode.Alpha7))
                    GlobalVars.manuFlipRGB[6]++;
                else if (Input.GetKeyDown(KeyCode.Alpha8))
                    GlobalVars.manuFlipRGB[7]++;

                // Each entry cycles through 0 to 3: an increment past 3 wraps it to 0.
                for (int i = 0; i < GlobalVars.manuFlipRGB.Length; i++)
                    if (GlobalVars.manuFlipRGB[i] > 3)
                        GlobalVars.manuFlipRGB[i] = 0;
            }
        }
    }

    public string GetInputFPS()
    {
        return "-";
    }

    /// <summary>
    /// Forwards the calibration value for one button only when USB input is enabled.
    /// </summary>
    public void SetCalibration(int butValue, float calValue)
    {
        if (GlobalVars.usbEnabled)
            ue_NeonFMChangeCal(butValue, calValue);
    }

    public void Main() { }
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

[Serializable]
public partial class RenderOptions : MonoBehaviour
{
    [NonSerialized]
    public static RenderOptions instance;


    [NonSerialized]
    public static double beatsElapsed = 1f; //Are we on some beat? (1 = beat 1, 1.25 = 25% to beat 2)
    /// <summary>
    /// Beat fractions for quantising, from a whole beat down to one sixteenth; quantizeSelection
    /// indexes this array.
    /// </summary>
    [NonSerialized]
    public static float[] quantizeTo = { 1f, 0.5f, 0.3333333f, 0.25f, 0.1666666f, 0.125f, 0.0833333f, 0.0625f };
    [NonSerialized]
    public static int quantizeSelection = 0;
    [NonSerialized]
    public static float timeSamples;
    [NonSerialized]
    public static float lastTimeSamples;
    [NonSerialized]
    public static float timeSamplesExact;
    [NonSerialized]
    public static float lastTimeSamplesExact;
    [NonSerialized]
    public static double beatSamples;
    [NonSerialized]
    public static double beatSamp;
    public bool testFirstNote; //Can be set to ignore scripting and move first note into receptors

    public Material[] videoMaterials;
    private Material videoMaterial;
    public Transform lightsGameObject;
    public Light[] sceneLights;
    private Color[] sceneLightsColorInitial;
    private float[] sceneLightsIntensityInitial;
    public Renderer skyboxRenderer;
    public Renderer worldWheelRenderer;


    [NonSerialized]
    public static StringBuilder songTitleShort = new StringBuilder(15);
    [NonSerialized]
    public static StringBuilder songTitle = new StringBuilder(15);
    [NonSerialized]
    public static StringBuilder songArtist = new StringBuilder(15);

    public GUIText noteDelayDebug; //How far off is DisplayNote from GetDingGCT?

    public Transform mainCameraTransform;
    public CameraOffsetPerspective guiCamOffset;
    public GameObject backgroundTop;
    public Transform notesFired; //A reference for the holder of Fired Notes.
    public Transform notesMissed; //A reference for the holder of Missed Notes.
    public Transform notesDifficulty;
    public Transform notesRemaining;

    public float baseNoteSpeed = 10f; //The zoom speed of notes in settings.  This is not multiplied by the progressing speed multipliers.


    //Camera Settings

    public Vector3 axisPosition = new Vector3(0, -15, 0);
    public float receptorHeight;
    public float updateSpeed;
    public float visibleDownAngleMin = -20f;
    public float visibleDownAngleMax = 260f;

    public int holdsPassed;
    public float holdResetTime;
    public float cameraFOV;
    public float cameraFOVAlt;
    public Vector3 cameraDownGameAlt;
    public Vector3 cameraDownGameAltNoMarquee;
    public Vector3 cameraUpGameAlt;
    public Vector3 cameraUpGameAltNoMarquee;
    public Vector3 cameraDownPosition = new Vector3(-2.25f, 9, 0);
    public Vector3 cameraDownPositionMobile;
    public Vector3 cameraDownRotation = new Vector3(74, 270, 0);
    public Vector3 cameraDownReplayPosition = new Vector3(0.88f, 27.2f, -2.4f);
    public Vector3 cameraDownReplayRotation = new Vector3(53, 300, 0);
    public Vector3 cameraUpPosition = new Vector3(2.25f, 9, 0);
    public Vector3 cameraUpPositionMobile = new Vector3(2.25f, 9, 0);
    public Vector3 cameraUpRotation = new Vector3(106, 270, 0);
    public Vector3 cameraUpReplayPosition = new Vector3(-1.7f, 25.9f, 1.4f);
    public Vector3 cameraUpReplayRotation = new Vector3(46, 109, 180);
    public Vector3 noteMeshAngle;
    public Vector3 noteLODAngle; //For the angle adjustments of LOD meshes
    public int musicChannels = 2;
    public float musicFrequency = 44100f;
    public int framerate = 60;

    //Note Managment
    public int nextNote, nextHold, nextDummy, lastNote, lastHold, lastDummy;

    public GameObject trackObject;

    public Transform[] trackLanes5; //Colors for each lane of track
    public Transform[] trackLanes3; //Colors for each lane of track

    Color receptorFrameColor;
    public Color receptorOn;
    public Color receptorOff;

    // low quality colors
    public Color receptorOnLowQuality;
    public Color receptorOffLowQuality;

    public float receptorRecess = 0.9f; //Distance of the receptors from their initial position to center
    public float receptorRecessBeginner = 0.9f;
    public float receptorRecessHard;
    public float receptorPulseAmount = 0.5f; //How far does the receptor move away when receiving a beat from the pulseBeat method?
    public float receptorPulseSpeed = 0.1f; //How fast does the receptor move to pulse per second?
    public int receptorColorID = 1; //Cache which color strip we're using to avoid constant loading
    public float receptorColorFade = 0.5f;
    /// <summary>
    /// Sets how much of each beat the pulse stays visible, e.g. 0.1 keeps it for the first tenth of
    /// the beat.
    /// </summary>
    public float pulseBeatLength = 0.1f; //Set between 0 and 1: How much of the beat should we continue to display the pulse?
    private float pulseBeatLengthSample;

    //Sound settings
    public GameObject noteRoller;
    public bool ready;
    public double angle;
    public double lastAngle;
    public bool holdReady = true;
    public int holdLast;
    public bool changedBPM; //Temp variable for debugging sync for DisplayOptions

    [NonSerialized]
    public static double secondsElapsed; //How many seconds have elapsed?

    public double secondsElapsedVisual;
    public double beatsElapsedExact = 1;
    public double secondsElapsedExact;
    public double firstBeatInSeconds; //How many seconds until the first beat?
    public double timeAtSongStart; //For syncing
    public double lastTimeSync;
    public bool testVar;
    public float waitTimer;

    public bool resync; //Is the game re-syncing?
    public bool postedScore; //Did we attempt to post a high score?

    public float noteExplodeSpin = 0.3f;
    public Vector3 noteExplodeVector = new Vector3(-12, 30, 0);
    public float noteExplodeMaxHeight = 6;

    public float resyncFirst = 1f; //Resync the first beat
    public float resyncEveryBeat = 16f; //Resync the song every X beats
    public float resyncMinimumInterval = 1f; //Cannot run resync more than every X seconds

    public string defaultPlayerName = "NEON";
    public string playerName;

    public bool wheelSpin;

    //World Scene
    public Transform worldMaster;
    public Vector3 worldMasterPosition;
    public Vector3 worldMasterInversePosition;
    public Vector2 worldLifeRange;
    public Vector2 worldLifeRangeInverse;
    public Transform[] world;
    public Material worldMaterial;
    public Material billboardMaterial;


    //Game Progression

    //Cached difficulty information.
    public int lastDifficulty;
    public int firstDifficulty;
    public int firstDifficultyIndex;
    public int currentDifficultyIndex;
    public float difficultyDownTimer;
    public float loseLifeTime = 4f; //If you miss, this is the cooldown for the next note to effect the life meter.
    public float noteSpeedChangeTime = 1f;
    public float noteSpeedChangeTimeRem; //Current timer
    public bool gameOver; //Becomes true when life meter hits zero.
    public float life;
    public bool respawn; //True after losing when you have credits remaining.
    public bool firstRespawn; //True if you lose first song
    public int[] sampleTimings; //Array for timing deviation values
    public int sampleTimingsNum; //Total number of values read
    public int maxNotesOnScreen = 100;
    public int maxHoldsOnScreen = 100;
    public int maxConnectorsOnScreen = 400;
    public GameObject timeProgressBar;
    public GameObject chartLines;
    public int chartPosition; //Where in the wheel is the song timeline?
    public LineRenderer chartLine;
    public Vector4 chartBounds; //Points that make up the edge of the song timeline.
    public bool expertDontLowerDifficulty;
    public int missConsecutive;
    public bool aborted; //Did we abort?
    public bool acceptCredit;
    public bool quitting;
    public bool scoresProtected;

    public bool startTimeEstimate;
    public double estimatedTime;
    public double estimatedTimeExact;

    #region Effects
    // world effects
    public AllalorGlitch glitchEffect;
    public Pixatron pixelateEffect;
    public GratuitousDubstep dubstepEffect;
    public FullScreenFastSepiaGray sepiaGrayEffect;
    public FullScreenWaterfall waterfallEffect;
    public FullScreenWarpy warpEffect;

    private bool startedInProMode;

    public int effectLastParsed = 0;
    public string effectType;
    private bool pixelEffectInUse = false;

    public Color effectColor;
    public float effectMax;
    public float effectDeltaIn;
    public float effectDeltaOut;
    public float effectSustain;
    public float effectRemaining;
    public float effectMag;

    public Texture[] waterfallTextures;
    private bool waterfallEffectInUse = false;
    private bool warpEffectInUse = false;
    #endregion
    
    #region VFX
    public GameObject flowerMasterLight;
    public Transform [] flowerLights;
    public Light[] flowerLightLights;
    private bool flowerLightsInUse = false;
    #endregion

    #region Video FX
    private bool dubRotateInUse = false;
    private bool dubZoomInUse = false;
    private bool dubColorInUse = false;
    private bool sepiaInUse = false;
    #endregion

    private double lastGoodTime;

    //World movement
    private float skyboxMoveAmount;
    public float skyboxMoveSpeed = 0.05f;
    private float skyboxMoveSpeedInitial = 1f;

    //Background Color Changes
    public Color skyboxColorInitial;
    public Color videoScreenColorInitial;
    public float videoScreenIntensityInitial;

    //MIDI Sample Calculations
    private float lastBeatsModulo;
    private int updateCycles = 0;
    private bool preheatScene;

    //LIGHTING STUFF
    public float videoLightPulseRateDefault = 2f;
    public float worldLightPulseRateDefault = 1f;
    public float skyLightPulseRateDefault = 1f;
    bool worldMasterForcePosition;
    private float worldMasterMoveSpeedDynamic;
    private float worldMasterMoveSpeed = 5;
    private Vector3 worldMasterTargetPosition;
    float lastLife;
    bool breakLifeChart;
    bool breakHerdNotes;
    bool breakProgressBar;
    noteform thisNoteform;
    int noteNum;

    //Song information read from .sm file
    SongInfo song;
    TranslateSM translate;

    //Song Return information
    public bool loadingNextLevel = false;

    // exit flags
    public bool exitRenderFlag = false;

    // begin logic flag
    public bool startReady = false;

    // controls speed of spin of marquee
    private float worldSpinSpeed = 1f;
    private float worldSpinSpeedInitial = 1f;

    public Component[,] receptorEmitters;

    public bool attractMode;

    // progress bar values for loading screen
    private float writeNoteFieldProgress;
    private float decompressionProgress;

    public bool playerEnteredCoin = false;

    public int polysMax;
    private int polysThisFrame;
    /// <summary>
    /// Per-object polygon counts are used to keep each frame's total under polysMax.
    /// </summary>
    private int polysNote = 292;
    private int polysHold = 124;
    private int polysConnector = 16;

    private double lastFixedTime;
    /// <summary>
    /// A ring of the last 30 frame deltas; nextDelta is the write index.
    /// </summary>
    private float[] lastDelta = new float[30];
    private int nextDelta;
    private double secondsElapsedOffset;
    private double offsetTime;
    private int timingMethodErrors;
    private float timeErrorThreshold = 0.05f;
    private int timingMethodErrorsAllowed = 1;
    public double timeValue;
    public double timeInEditPause;
    private moveMethod lastMethod;

    private float strobeSpeed = 1f / 60f;
    private bool wheelLightsInUse;
    private bool skyLightsInUse;
    private bool videoLightsInUse;
    private bool wheelSpeedInUse;

    #region Onscreen Controller Touch Input Overlays
    public GameObject touchInput5key;
    public GameObject touchInput3key;
    public GameObject touchInputWorldspace;
    public GameObject touchInputSelect;
    public GameObject headerObject;
    public GameObject evaluationUI;
    #endregion

	//////////////////////////////////////////////////////////////WorldSpace Parameters - BLAH
	public Vector3[] track2dparams;
    #region Start Function
    // Note::::::CAREFUL
    // This awake executes BEFORE GameplaySettings sets the initial values for the song etc. 
    // Objects using this information should probably do it in Start().
    //
    public virtual void Awake()
    {
        // singleton this object for easy access 
        instance = this;

        wheelSpin = false;

        #region Change to Gameplay Screen
        // we are back from pause OR we've really started
        GlobalVars.ChangeScreen(screen.gameplay);
        #endregion

        #region Start Music
        // Music is restarted on every entry to gameplay, including a return from pause.
        StartCoroutine(GlobalVars.instance.RestartAudio());
        #endregion

        #region Turn Lights Off
        // turn light visualizer off if we've selected low quality
        lightsGameObject.gameObject.SetActive(!GlobalVars.instance.lowQuality);
        #endregion
    }

    public virtual IEnumerator ForceExitGameplayLevel()
    {
        // The fade-out finishes before the loading screen is shown, and the abort flag and error
        // flags are cleared before the exit coroutine starts.
        AdController.ToggleTapjoyConnection(true);
        yield return StartCoroutine(Fader.instance.WaitForFadeOut());
        GlobalVars.instance.ShowLoadingScreen();

        // const set on this page to indicate we've abandoned
        this.abortDemo = true;

        // Error flags (song specific)
        Assets.errorLoading = false;
        InGameCredits.CreditCheckFailed = false;

        StartCoroutine(ExitGameplayLevel());
    }

    private double gameStartTime = -1f;
    #endregion

    public virtual double GetTimeSinceGameStart()
    {
        // The check only logs; the value returned before start is measured from -1 and is not a
        // real elapsed time.
        if (gameStartTime == -1)
            Debug.Log("game has not started yet!");

        return PreciseTime.time - gameStartTime;
    }

    #region Update Loading

    public virtual IEnumerator UpdateLoadingScreen()
    {
        // Download progress is looked up by the lower-case short title.
        string l_lowerCaseUniqueName = song.shortTitle.ToString().ToLower();

        // Updates the three loading bars every frame until gameplay is ready to start.
        while (startReady == false)
        {
            // assign the download loading progress bar
            float l_songProgress = AssetLoader.instance.GetSongSpecificDownloadProgress(l_lowerCaseUniqueName,
                GlobalVars.instance.stereoAudio);
            LoadingScreenController.SetScreenDownloadBarProgress(l_songProgress);

            // assign the decompression progress bar
            LoadingScreenController.SetScreenDecompressBarProgress(decompressionProgress);

            // assign the note field progress bar
            LoadingScreenController.SetScreenNoteBarProgress(writeNoteFieldProgress);

            yield return null;
        }
    }
    #endregion

    #region Load Scripts
    public virtual void LoadScripts()
    {
        //Figure out which GameSettings object is the master (for debugging setups)
        GameObject GameSettingsObject = GameObject.Find("Game Settings");
        GameObject GameplaySettingsObject = GameObject.Find("Gameplay Settings");

        //Grab the SongInfo script that holds the song to be played
        song = (SongInfo)GameSettingsObject.GetComponent(typeof(SongInfo));
        translate = (TranslateSM)GameplaySettingsObject.GetComponent(typeof(TranslateSM));

        chartLine = (LineRenderer)chartLines.GetComponent(typeof(LineRenderer));

        //Failsafe for debugger
        if (GameplaySettingsObject == null)
            GameSettingsObject.GetComponent<GUIText>().text = "Render cannot find GameplaySettings.\n";
    }
    #endregion

    #region Make Note Receptors


    public virtual void MakeReceptors()
    {
        // The receptor skin texture must be set before spawning, since every receptor shares this
        // material.
        Assets.instance.receptorMaterial.mainTexture = Assets.instance.skinTextures[Assets.instance.noteColorsSelection];

        //Generate the receptor object based on the number of panels in the field
        for (int i = 0; i < Notefield.notePanels; i++)
        {
            //Spawn the receptor
            Notefield.instance.receptorTransforms[i] = ((GameObject)Instantiate(Assets.instance.receptorPrefab, Notefield.instance.notePanelPositionInitial[i], Quaternion.Euler(Notefield.instance.receptorPanelRotation))).transform;

            //Add ring texture
            ((ReceptorDisplay)(Notefield.instance.receptorTransforms[i].GetComponent(typeof(ReceptorDisplay)))).SetColorRing(i);

            Notefield.instance.receptorTransforms[i].gameObject.name = "Note Receptor";

            //Give lanes unique materials to support pulsing
            Notefield.instance.laneDynamicMaterials[i] = Instantiate(trackLanes5[i + 1].GetComponent<Renderer>().material) as Material;
            // Lane transforms are offset by one, so panel i uses track element i + 1, and both
            // track arrays need at least notePanels + 1 entries.
            trackLanes5[i + 1].GetComponent<Renderer>().material = Notefield.instance.laneDynamicMaterials[i];
            trackLanes3[i + 1].GetComponent<Renderer>().material = Notefield.instance.laneDynamicMaterials[i];

            //Reposition
            if (GlobalVars.instance.miniMode)
            {
                float newZ = Notefield.instance.receptorTransforms[i].position.z * Notefield.instance.notePanelScaleMini;
                Vector3 p = Notefield.instance.receptorTransforms[i].position;
                p.z = newZ;
                Notefield.instance.receptorTransforms[i].position = p;
            }

            // modulate the emitter particles
            Component[] emitters = Notefield.instance.receptorTransforms[i].GetComponentsInChildren(typeof(ParticleSystem));

            // initialize
            if (i == 0) receptorEmitters = new Component[Notefield.notePanels, emitters.Length];

            for (int j = 0; j < emitters.Length; j++)
                receptorEmitters[i, j] = emitters[j];

            // set the particles
            ExplodeReceptor(noteform.note, i);

            //	Make beginner mode objects dissapear
            if (GlobalVars.instance.tripleMode)
            {
                // set the scale
                Vector3 p = Vector3.one * Notefield.instance.notePanelScaleBeginner;

                // The y scale stays at 1 so receptor height is not shrunk with the beginner scale.
                p.y = 1;
                Notefield.instance.receptorTransforms[i].localScale = p;

                // adjust the z pos of pro mode notes for triple mode
                float zPos = 0;
                float newZ;

                switch (i)
                {
                    case 0:
                        zPos = Notefield.instance.notePanelPositionBeginner[0].z;
                        // The beginner z position is also reduced by the mini scale when both
                        // modes are active.
                        if (GlobalVars.instance.miniMode) zPos *= Notefield.instance.notePanelScaleMini;
                        newZ = zPos; p = Notefield.instance.receptorTransforms[i].position;
                        p.z = newZ; Notefield.instance.receptorTransforms[i].position = p;
                        break;

                    case 1:
                        Notefield.instance.receptorTransforms[i].localScale = Vector3.zero;
                        break;

                    case 2:
                        zPos = Notefield.instance.notePanelPositionBeginner[1].z;
                        if (GlobalVars.instance.miniMode) zPos *= Notefield.instance.notePanelScaleMini;
                        newZ = zPos; p = Notefield.instance.receptorTransforms[i].position;
                        p.z = newZ; Notefield.instance.receptorTransforms[i].position = p;
                        break;

                    case 3:
                        Notefield.instance.receptorTransforms[i].localScale = Vector3.zero;
                        break;

                    case 4:
                        zPos = Notefield.instance.notePanelPositionBeginner[2].z;
                        if (GlobalVars.instance.miniMode) zPos *= Notefield.instance.notePanelScaleMini;
                        newZ = zPos; p = Notefield.instance.receptorTransforms[i].position;
                        p.z = newZ; Notefield.instance.receptorTransforms[i].position = p;
                        break;
                }
            }

            //Scale it after positions are determined
            if (GlobalVars.instance.miniMode)
            {
                float newX = Notefield.instance.receptorTransforms[i].localScale.x * Notefield.instance.notePanelScaleMini;
                Vector3 p = Notefield.instance.receptorTransforms[i].localScale;
                p.x = newX;
                Notefield.instance.receptorTransforms[i].localScale = p;

                float newZ = Notefield.instance.receptorTransforms[i].localScale.z * Notefield.instance.notePanelScaleMini;
                p = Notefield.instance.receptorTransforms[i].localScale;
                p.z = newZ;
                Notefield.instance.receptorTransforms[i].localScale = p;

                // scale emitter particles
                // Color Emitters
                ((ParticleSystem)Notefield.instance.receptorTransforms[i].GetComponent(typeof(ParticleSystem))).startSize = ((ParticleSystem)Notefield.instance.receptorTransforms[i].GetComponent(typeof(ParticleSystem))).startSize * Notefield.instance.notePanelScaleMini;

                // Spark Emitters
                for (int je = 0; je < Notefield.instance.receptorTransforms[i].childCount; je++)
                    if (((ParticleSystem)Notefield.instance.receptorTransforms[i].GetChild(je).GetComponent(typeof(ParticleSystem))) != null)
                        ((ParticleSystem)Notefield.instance.receptorTransforms[i].GetChild(je).GetComponent(typeof(ParticleSystem))).startSize = ((ParticleSystem)Notefield.instance.receptorTransforms[i].GetChild(je).GetComponent(typeof(ParticleSystem))).startSize * Notefield.instance.notePanelScaleMini;
            }
        }

        // Final placement, rotation and recess are applied by MoveReceptors, which overwrites the
        // spawn positions set above.
        MoveReceptors();
    }

    // begin helper functions for refactor 
    public virtual void MoveReceptors()
    {
        for (var i = 0; i < Notefield.notePanels; i++)
        {
            Notefield.instance.receptorTransforms[i].position = Notefield.instance.notePanelPositionInitial[i];

            // further recess the notes if they are in the side panels
            if (GlobalVars.instance.tripleMode)
            {
                // Maps panels to beginner slots: panel 2 to 1, panel 4 to 2, every other panel to
                // 0; hidden panels 1 and 3 therefore sit at slot 0.
                var b = i;
                if (i == 2) b = 1;
                else if (i == 4) b = 2;
                else b = 0;

                // set the position with the modifed vectors for the triple panel
                Notefield.instance.receptorTransforms[i].position = Notefield.instance.notePanelPositionInitial[b];

                // adjust the z pos of pro mode notes for triple mode
                var zPos = Notefield.instance.notePanelPositionBeginner[b].z;
                var newZ = zPos;
                Vector3 p = Notefield.instance.receptorTransforms[i].position; p.z = newZ; Notefield.instance.receptorTransforms[i].position = p;
            }

            else
            {
                Notefield.instance.receptorTransforms[i].position = Notefield.instance.notePanelPositionInitial[i];
            }

            //	Set Rotations
            Notefield.instance.receptorTransforms[i].rotation = Quaternion.Euler(Notefield.instance.receptorPanelRotation);

            var rot = GlobalVars.instance.centerNoteRotation;
            // A negative speed multiplier mirrors the centre rotation so the receptors tilt the
            // other way.
            if (SongOptions.instance.speedNewMultiplier < 0) rot *= -1;
            if (GlobalVars.instance.centerNotes) Notefield.instance.receptorTransforms[i].RotateAround(Vector3.zero, Vector3.forward, rot);
            else if (GlobalVars.playerNoteSpeed < 0 && GlobalVars.instance.onScreenController) Notefield.instance.receptorTransforms[i].RotateAround(Vector3.zero, Vector3.forward, -1);

            // store the initial object positions in GlobalVars.notePanelPosition
            ref Vector3 to = ref Notefield.instance.notePanelPosition[i];
            to = Notefield.instance.receptorTransforms[i].position;

            // Reposition for MiniMode
            if (GlobalVars.instance.miniMode)
            {
                float newZ = Notefield.instance.receptorTransforms[i].position.z * Notefield.instance.notePanelScaleMini;
                Vector3 p = Notefield.instance.receptorTransforms[i].position;
                p.z = newZ;
                Notefield.instance.receptorTransforms[i].position = p;
            }

            // The panel rotation is reset from its initial value each time, so repeated calls do
            // not keep adding the centre rotation.
            Notefield.instance.notePanelRotation.x = Notefield.instance.notePanelRotationInitial.x;

            // begin rotation calculations
            if (GlobalVars.instance.centerNotes) Notefield.instance.notePanelRotation.x = Notefield.instance.notePanelRotation.x - rot;

            // move notes to center based on state
            Notefield.instance.receptorTransforms[i].position = Vector3.MoveTowards(Notefield.instance.receptorTransforms[i].position, Vector3.zero, receptorRecess);
        }
    }

    public virtual void DestroyReceptors()
    {
        // Array slots are cleared even when the object is already gone, so the arrays can be
        // refilled by MakeReceptors.
        for (var i = 0; i < Notefield.instance.receptorTransforms.Length; i++)
        {
            if (Notefield.instance.receptorTransforms[i] != null) Destroy(Notefield.instance.receptorTransforms[i].gameObject);
            Notefield.instance.receptorTransforms[i] = null;
        }

        for (var i = 0; i < Notefield.instance.laneDynamicMaterials.Length; i++)
        {
            // The lane materials are runtime copies, so they are destroyed here along with the
            // receptors.
            if (Notefield.instance.laneDynamicMaterials[i] != null) Destroy(Notefield.instance.laneDynamicMaterials[i]);
            Notefield.instance.laneDynamicMaterials[i] = null;
        }
    }
    // end refactor functions
    #endregion

    // more precise on the normal update 
    private float slowNoteLogicRate = 0.1f;
    private WaitForSeconds slowNoteLogicWait = new WaitForSeconds(0.1F);
    public float connectStepMultiplier = 640f;

    #region Fixed Update Function
    public virtual void FixedUpdate()
    {
        // begin game logic
        if (startReady == false) return;

        // The exact sample estimate must be computed before the beat counter reads it.
        CalcEstimatedTimeSamplesExact();

        BeatCounterExact();

        // Stored after the beat counter runs so that the next step can compare against this step's
        // value.
        lastTimeSamplesExact = timeSamplesExact;

        // In attract mode any button press or a coin ends the demo, and the aborted flag keeps
        // Abort from running more than once.
        if (attractMode)
            if (InputOptions.instance.buttonsDownAny || playerEnteredCoin)
                if (!aborted)
                    Abort();
    }

    #endregion

    #region Set Receptor Colors
    public virtual void SetReceptorColors()
    {
        for (var i = 0; i < Notefield.instance.laneDynamicMaterials.Length; i++)
        {
            // fade the receptors
            var tempColor = Color.Lerp(Assets.instance.noteColors[i], Color.black, receptorColorFade);

            //  Do track fading too if we're in non-lowQuality
            var trackVar = 0f;
            // With no track present the lane keeps the full note colour.
            if (Track.instance != null) trackVar = 1f - Track.instance.laneBrightness;
            var trackColor = Color.Lerp(Assets.instance.noteColors[i], Color.black, trackVar);
            // Alpha is set to zero on the lane colour.
            trackColor.a = 0;

            Notefield.instance.laneDynamicMaterials[i].color = trackColor;

            // turn off things for triple mode
            if (GlobalVars.instance.tripleMode)
            {
                // In triple mode the hidden lanes 1 and 3 are painted black.
                if (i == 1)
                    Notefield.instance.laneDynamicMaterials[i].color = Color.black;
                else if (i == 3)
                    Notefield.instance.laneDynamicMaterials[i].color = Color.black;
            }
        }

        // change the colors of the receptors on the mobile touch overlay
        for (var ia = 0; ia < GameplayGUI.instance.onScreenControllerImages.Length; ia++ )
        {
            // Note colours are indexed by overlay image, so noteColors must have at least as many
            // entries as the touch overlay images.
            GameplayGUI.instance.onScreenControllerImages[ia].color = Assets.instance.noteColors[ia];
            GameplayGUI.instance.onScreenControllerFills[ia].color = Assets.instance.noteColors[ia];
        }

        // Caches the selected skin so the colour strip is not reloaded when nothing has changed.
        receptorColorID = Assets.instance.noteColorsSelection;
    }
    #endregion

    public virtual void SetNeonColors()
    {
        // Selection 0 is the default skin; SetSkin applies it.
        Assets.instance.noteColorsSelection = 0;
        Assets.instance.SetSkin();
    }

    #region Update Function
    public virtual void LateUpdate()
    {
        // don't do anything if we haven't started yet
        if (startReady == false) return;

        // if all loading and course generation completes, we can initialize 
        if (preheatScene == false)
        {
            // Counts rendered frames after loading; the game starts only once the configured
            // number of preheat frames has passed.
            updateCycles++;

            if (updateCycles >= GlobalVars.instance.preheatGameplayFrames)
            {
                // Set before starting the coroutine so StartGame is launched exactly once.
                preheatScene = true;

                StartCoroutine(StartGame());
            }
        }

        // implement effects each frame
        DisplayEffects();
    }
    #endregion

    //	Helper Function for starting The game
    public virtual IEnumerator StartGame()
    {
        // wait for music to begin playing before resuming fade in
        while (SoundManager.instance.musicPlayer[1].isPlaying == false) yield return null;

        // force header active
        GameplayGUI.instance.ResetHeader();

        //	Start camera animations on specified mode
        mainCamAnim.Play("camera-gameplay-wheelzoomin mobile");

        // Only a single game shows the pause button and drops the network connection; the cancel
        // button is shown in every state.
        if (GlobalVars.playerstate == state.singlegame)
        {
            GlobalVars.instance.mobilePauseButton.gameObject.SetActive(true);
            Communications.instance.ForceDisconnect();
        }
        GlobalVars.instance.mobileCancelButton.gameObject.SetActive(true);

        // A negative speed multiplier flips the note direction, so the camera also has to be
        // updated in that case.
        if (GlobalVars.instance.altScreenDisplay || !(SongOptions.instance.speedNewMultiplier >= 0))
            UpdateCamera();

        //	Back from pause
        Fader.instance.FadeIn();
    }

    #region SetTimeSamples
    public virtual void SetTimeSamples(double inputTime)
    {
        // Zero or negative start times are clamped to 0.01 seconds, so the sample, second and beat
        // counters below never begin at or before zero.
        if (inputTime <= 0) inputTime = 0.01f;
        // Converts seconds to a sample position at the music frequency, e.g. 2 seconds at 44100
        // gives 88200 samples.
        timeSamples = (float)(inputTime * musicFrequency);
        lastTimeSamples = timeSamples;
        // The last and exact sample counters are set equal to the new position, so the first frame
        // after a seek sees no jump.
        lastTimeSamplesExact = lastTimeSamples;
        // Seconds elapsed include the song's music offset, while timeSamples does not, so the two
        // clocks differ by exactly that offset.
        secondsElapsed = inputTime + song.musicOffset;
        secondsElapsedExact = secondsElapsed;
        secondsElapsedVisual = secondsElapsedExact;
        // Beats come from samples per beat plus the offset converted to beats, e.g. at 120 bpm an
        // offset of 0.5 seconds adds 0.5 * 2 = 1 beat.
        beatsElapsed = ((timeSamples / beatSamples) + (song.musicOffset * (song.bpm / 60f)));
        beatsElapsedExact = beatsElapsed;
    }
    #endregion


    public virtual void CalcEstimatedTimeSamples()
    {
        // Only the estimating move methods smooth the clock; the sample-based methods read the
        // audio position directly in the else branch.
        if (GlobalVars.instance.noteMoveMethod != moveMethod.samples && GlobalVars.instance.noteMoveMethod != moveMethod.absoluteAndSamples)
        {
            // estimate current song time based on current dT and user's input lag
            double currentMusicTime;
            // Reads the audio source's playback position in samples and converts it to seconds
            // using the configured music frequency.
            currentMusicTime = SoundManager.instance.musicPlayer[1].timeSamples / musicFrequency;

            // During the first 3 seconds after song start, or before any estimate exists, the
            // estimate is snapped straight to the audio position.
            if (startTimeEstimate == false || PreciseTime.time - timeAtSongStart < 3f)
            {
                startTimeEstimate = true;
                estimatedTime = currentMusicTime;
            }
            else
            {
                // In edit mode the clock follows the audio position exactly, so seeking and
                // pausing in the editor take effect at once.
                if (GlobalVars.editMode)
                {
                    estimatedTime = currentMusicTime;
                }
                else
                {
                    // Between audio updates the estimate advances by frame time, but only while
                    // the sound is not paused.
                    if (SoundManager.paused == false) estimatedTime += PreciseTime.deltaTime;

                    var timingDelta = currentMusicTime - estimatedTime;

                    // The estimate is corrected whether it lags behind or runs ahead of the
                    // audio.
                    if (timingDelta != 0f)
                    {
                        // Small lags are closed by 1% per call for smooth motion; a lag above 25
                        // ms is closed fully at once, e.g. a 40 ms lag snaps immediately while 10
                        // ms moves by only 0.1 ms.
                        var fraction = 0.01f;
                        if (Math.Abs(timingDelta) > 0.025f) fraction = 1f;
                        estimatedTime += timingDelta * fraction;
                    }
                }
            }

            // The smoothed seconds are turned back into a sample position so both branches feed
            // timeSamples in the same unit.
            timeSamples = (float)(estimatedTime * musicFrequency);
        }
        else
        {
            timeSamples = SoundManager.instance.musicPlayer[1].timeSamples;
        }
    }

    // handle both miss and good on the actual notes themselves
    #region Edit & Create Notes
    private Note noteComCNM; // note Component for comparing note
    private double newPosition;
    private Transform noteTrans; // note Component verbose
    private double noteSecs;
    private double missLength = new double();
    private double secondsLeft;
    private double lateLength = new double();
    private double goodLength = new double();

    private Note noteComCNA; // note Component for comparing note

    public double editOffset = 0f;
    private double transitPosition;
    private double lastPosition;

    private Note noteComAN; // note Component for comparing note
    private Transform noteTransAN; // note Component verbose
    private GameObject noteObjAN; // note Component verbose
    private int noteTypeAN; // last used note type

    public Animation mainCamAnim;
    #endregion

    #region Create Connectors
    private List<Vector2> lineNodes = new List<Vector2>(3000);
    #endregion

    #region Game Over
    private Note noteComGR;
    private Coroutine slowNoteLogicRoutine;
    public bool timerExpired = false;
    bool gameOverRun = false;
    public bool savedGame;
    bool fadeOut;
    bool loadedTimerOnce;
    bool abortDemo;
    #endregion

    #region Lower Difficulty If Not Passing
    private bool lowerDifficultyWait;
    private Note noteComLDE;
    private double noteSecsRemainingLDE;
    #endregion
    #region Create Choreography Note Actual
    float visibleAngle;
    private float noteSecondsLeft;
    private double noteSecond;
    private GameObject noteObject;
    private Transform thisNoteTrans;

    private bool maxNotesReached = false;
    #endregion

    #region Explode Notes

    // list to cache notes actually displaying when we need to explode
    public List<Note> explodedNotesWithDisplays = new List<Note>();
    public List<Note> explodedHoldsWithDisplays = new List<Note>();

    // typical notes missing (ints)
    public int notesWithoutDisplays;
    private int notesWithoutDisplaysInProgress;

    public int holdsWithoutDisplays;
    private int holdsWithoutDisplaysInProgress;

    // SPECIFY A NOTE TO EXPLODE
    private Note noteComCNV;
    #endregion
}

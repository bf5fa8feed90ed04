/*
 * Drives the in-game heads-up display of a rhythm game each frame: the life meter shader, the
 * timing needle and its percentage readout, early/late hint texts, fading judgement labels, the
 * header (score, high score, difficulty, speed, combo, quit hint) and, in network games, a ranked
 * lobby list. Start runs once, waits until RenderOptions reports startReady, and then places
 * labels for the current layout. Update then refreshes the life meter, judgement fades, needle and
 * header in a fixed order. Other code pushes hit results in through ShowEvaluation,
 * MoveNeedle(float), TriggerEvalText, newCombo and inaccuracy. Many draw steps compare against
 * cached prev* values so text is rewritten only when the shown value changes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Text;
using Boo.Lang.Runtime;
using StringBuilderExtensionMethods;
[System.Serializable]
public class GameplayGUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only when it still points at this object, so a newer
    /// instance is never wiped by an older one being destroyed.
    /// </summary>
    [System.NonSerialized]
    public static GameplayGUI instance;
    [Header("Numbers")]
    public float comboLabelSize;
    public float comboSize;
    /// <summary>
    /// The combo counter stays blank until Evaluation.combo reaches this value.
    /// </summary>
    public int comboShowAfter = 10;
    /// <summary>
    /// Scale the combo is set to on a new combo; AnimateCombo then multiplies it by comboPulseSpeed
    /// each frame until it drops to 1 or below.
    /// </summary>
    public float comboPulseAmount = 1.5f;
    public float comboPulseSpeed = 0.9f;
    /// <summary>
    /// Seconds for timingAlpha to fall from 1 to 0; Update subtracts deltaTime / timingFadeAfter
    /// each frame.
    /// </summary>
    public float timingFadeAfter = 1;
    public float lifePanelPulse = 0.1f;
    /// <summary>
    /// Multiplier on the needle alpha for the percentage text; with 2 the text stays fully opaque
    /// until timingAlpha drops below 0.5.
    /// </summary>
    public float timeScoreMultiple = 2;
    /// <summary>
    /// Used as needleTime / needleTimePassed in MoveNeedle to pace the needle's glide toward its
    /// target.
    /// </summary>
    public float needleTime = 0.1f;
    public float textEvalTime = 1f;
    [Header("Positions & Rotations")]
    public Vector2 lifePanelRotation = new Vector2(-11, 11);
    public float menuLabelTopPosition = 0.233f;
    public float menuItemTopPosition = 0.241f;
    public float menuLabelBotPosition;
    public float menuItemBotPosition;
    public float timeScoreTopPosition;
    public float timeScoreBotPosition;
    /// <summary>
    /// Overwritten in Start with the needle's starting z, and used as the scale of every needle
    /// offset: target z = needleMin * needleInaccuracy.
    /// </summary>
    public float needleMin = 0.27f;

    [Header("Colors & Alpha")]
    public Color[] colorPalette;
    public float laneFlashAlpha;
    public float timingAlpha = 1f;
    public float needleAlpha = 0.1f;
    public float needleGuideAlpha;
    public float needleGuideAlphaTruePerfect;
    public float needleGuideSpeedMult;
    public float textEvalAlpha = 0.3f;
    [Header("Strings")]
    public string scoreLabelText = "YOUR SCORE";
    public string highScoreLabelText = "HIGH SCORE";
    public string comboLabelText = "COMBO";
    public string speedLabelText = "SPEED";
    public string quitText = "HOLD 'BACK' TO QUIT";
    [Header("Objects")]
    public TMPro.TextMeshPro textEvalEarlyTop;
    public TMPro.TextMeshPro textEvalEarlyBot;
    public TMPro.TextMeshPro textEvalLateTop;
    public TMPro.TextMeshPro textEvalLateBot;
    public Transform lifePanelTrans;
    public Material lifePanelMaterial;
    public RectTransform multiObjects;
    public GameObject[] multiLobbyObjects;
    public RectTransform multiLobby;
    public TMPro.TextMeshProUGUI multiLobbyTitle;
    public TMPro.TextMeshProUGUI[] multiLobbyRanks;
    public TMPro.TextMeshProUGUI[] multiLobbyPlayers;
    public TMPro.TextMeshProUGUI[] multiRankPlayers;
    public TMPro.TextMeshProUGUI[] multiRankScores;
    public Sprite[] multiSprites;
    /// <summary>
    /// Lobby layout arrays; 62 and 63 must be at least as long as the number of rows UpdateNetstats
    /// fills (up to five).
    /// </summary>
    Vector3[] multiRankPosition;
    Image[] multiGraphics;
    public Transform timingNeedle;
    public Material timingMaterial;
    public Material timingMaterialLowQuality;
    public Transform timingNeedleBase;
    public SpriteRenderer timingNeedleBaseImage;
    public TMPro.TextMeshPro timeScore;
    public GameObject gameguiElements;
    public GameObject gameguiCamera1;
    public RectTransform gameguiHeader;
    public RectTransform gameguiScore;
    public RectTransform gameguiSpeed;
    public RectTransform gameguiTitle;
    public RectTransform gameguiDifficulty;
    public RectTransform gameguiHighScore;
    public TMPro.TextMeshProUGUI gameguiDifficultyText;
    public TMPro.TextMeshProUGUI gameguiDifficultyLabelText;
    public TMPro.TextMeshProUGUI gameguiHighScoreText;
    public TMPro.TextMeshProUGUI gameguiHighScoreLabelText;
    public TMPro.TextMeshProUGUI gameguiScoreText;
    public TMPro.TextMeshProUGUI gameguiScoreLabelText;
    public TMPro.TextMeshProUGUI gameguiSongTitleText;
    public TMPro.TextMeshProUGUI gameguiArtistText;
    public TMPro.TextMeshProUGUI gameguiSpeedText;
    public TMPro.TextMeshProUGUI gameguiSpeedLabelText;
    public TMPro.TextMeshProUGUI gameguiQuitText;
    public TMPro.TextMeshProUGUI gameguiComboText;    //combo counter
    public TMPro.TextMeshProUGUI gameguiComboLabelText;
    public Transform gameguiCombo;
    public TMPro.TextMeshProUGUI gameguiSystemMessage;
    public Transform loadingScreen;
    public RawImage loadingBanner;
    public TMPro.TextMeshProUGUI[] loadingText;
    public UnityEngine.UI.Slider[] loadingProgress;
    public Image[] loadingImage;

    public GameObject onScreenController;
    public TMPro.TextMeshProUGUI[] evalText;
    public UnityEngine.UI.Image[] onScreenControllerImages;
    public UnityEngine.UI.Image[] onScreenControllerFills;
    /// <summary>
    /// Fetched in LoadScripts, and lazily in SetOnScreenController if that is called first.
    /// </summary>
    private Canvas onScreenControllerCanvas;
    private SongInfo song;
    private Evaluation evaluation;
    private Coroutine hideEvaluation;
    public GameObject countPerfectLabel;
    public GameObject countTruePerfectLabel;
    public GameObject countTruePerfectGroup;
    private bool lastHitWasTruePerfect;
    /// <summary>
    /// One start time per judgement label, indexed like evalText, so it must hold at least
    /// evalText.Length entries; a value of 0 leaves that label fully faded.
    /// </summary>
    public double[] evalShowStartTimes = new double[4];
    /// <summary>
    /// Seconds a judgement label takes to fade from alpha 1 to 0 in UpdateEvaluationTexts.
    /// </summary>
    public float evaluationTweenTime = 0.83f;
    /// <summary>
    /// State for ShowSystemMessage: the in-progress flag lets overlapping calls append to the
    /// visible text instead of starting a second slide-in.
    /// </summary>
    private string systemMessageQueue;
    private bool systemMessageInProgress;
    private float systemMessageTimeRemaining;
    private bool systemMessageShown = true;
    /// <summary>
    /// Rest x of the system message, captured in Awake before any slide animation moves it.
    /// </summary>
    private float systemMessageInitialPosX;

    /// <summary>
    /// Cached last-drawn values; each starts at a value the live data is unlikely to hold so the
    /// first DrawHeader pass writes every label.
    /// </summary>
    private float prevNewHighScore = -1;
    private float prevScore = -1;
    private int prevSpeedNewMultiplier = 1000;
    private int prevDifficultyDisplayed = -1;
    private int prevCombo = -1;
    private string prevPlayerName;
    /// <summary>
    /// Capacity 4 with max capacity 4: any number written through it (difficulty, speed, combo)
    /// must fit in four characters, or the builder throws ArgumentOutOfRangeException.
    /// </summary>
    private System.Text.StringBuilder fourDigitHelper = new System.Text.StringBuilder(4, 4);
    private string[] thisNetstat;
    private System.Text.StringBuilder lobbyNetRankString = new System.Text.StringBuilder();
    private System.Text.StringBuilder lobbyNetPlayerString = new System.Text.StringBuilder();

    [Header("Foreign dynamic variables")]
    [System.NonSerialized]
    public bool newCombo;
    [System.NonSerialized]
    public float inaccuracy;
    /// <summary>
    /// Each entry is an underscore-separated record whose first field is parsed as the player's
    /// score when UpdateNetstats sorts the lobby.
    /// </summary>
    public List<string> playerNetStats = new List<string>();
    private float playerScore;
    [System.NonSerialized]
    public static int playerRank;
    private int lobbyRank;
    public string localPlayerName = string.Empty;
    [System.NonSerialized]
    public static bool finalizeNetstats;
    [Header("Local dynamic variables")]
    public bool buildingLifeMeter;
    /// <summary>
    /// Life meter state: life is 0–1, and sublife ramps within each beat up to sublifeMax, which is
    /// itself chosen from sublifeRange by life.
    /// </summary>
    private float sublife;
    Vector2 sublifeRange = new Vector2(0.02f, 0.3f);
    private float sublifeMax = 0.1f;
    private float life;
    /// <summary>
    /// Needle state: needleInaccuracy is the signed target (-1..1), needleLastPosition is the z the
    /// current glide starts from, and needleTimePassed is the time since the last hit.
    /// </summary>
    private float needleRange;
    private int prevNeedleScore = -1;
    private bool inaccuracyPositive;
    private float needleTimePassed;
    private float needleInaccuracy;
    private float needleLastPosition;
    [System.NonSerialized]
    public float lastScore;
    private float needleNextPosition;
    public Color needleColorBase;
    private float textEvalLastZ;
    /// <summary>
    /// Resting z of the early and late hint texts, captured in Start; DrawEvalText eases the texts
    /// back to these values.
    /// </summary>
    private float textEvalEarlyZ;
    private float textEvalLateZ;
    private float textEvalTimeRem;
    private float comboLabelNewSize;
    private float comboNewSize;

    /// <summary>
    /// Looks objects up by name, so scenes must contain objects called "Game Settings" and
    /// "Gameplay Settings" with SongInfo and Evaluation on the former, or later draws that use song
    /// or evaluation fail.
    /// </summary>
    public virtual void LoadScripts()
    {
        GameObject config = null;
        GameObject configGame = null;
        config = GameObject.Find("Game Settings");
        configGame = GameObject.Find("Gameplay Settings");
        onScreenControllerCanvas = (Canvas)onScreenController.GetComponent(typeof(Canvas));
        song = (SongInfo)config.GetComponent(typeof(SongInfo));
        evaluation = (Evaluation)config.GetComponent(typeof(Evaluation));
    }

    /// <summary>
    /// Toggles both the canvas component and the GameObject so the overlay is hidden either way.
    /// </summary>
    public virtual void SetOnScreenController(bool active)
    {
        if (onScreenControllerCanvas == null) onScreenControllerCanvas = (Canvas)onScreenController.GetComponent(typeof(Canvas));
        onScreenControllerCanvas.enabled = active;
        onScreenController.SetActive(active);
    }

    public virtual void Awake()
    {
        instance = this;



        // Captured here rather than in Start because ShowSystemMessage offsets the position
        // relative to it.
        systemMessageInitialPosX = gameguiSystemMessage.transform.localPosition.x;
    }

    /// <summary>
    /// Runs as a coroutine: setup before the wait happens on the first frame, while label placement
    /// and DrawLifeMeter happen only after RenderOptions.instance.startReady is true.
    /// </summary>
    public virtual IEnumerator Start()
    {
        LoadScripts();
        gameguiSystemMessage.gameObject.SetActive(false);
        GlobalVars.instance.gameplayTitleLabel.gameObject.SetActive(false);
        GlobalVars.instance.gameplayHighScoreLabel.gameObject.SetActive(false);
        if (!GlobalVars.instance.showMascots)
        {
            // Loading image index 0 is used without mascots and index 3 with them; both images get
            // the same sprite.
            loadingImage[0].sprite = Assets.instance.loadingScreens[0];
            loadingImage[1].sprite = Assets.instance.loadingScreens[0];
        }
        else
        {
            loadingImage[0].sprite = Assets.instance.loadingScreens[3];
            loadingImage[1].sprite = Assets.instance.loadingScreens[3];
        }
        if (GlobalVars.instance.miniMode)
        {
            // Mini mode scales the needle's z by the note panel scale and divides the readout's x
            // scale by it, so the readout keeps its width on the shrunken field.
            timingNeedle.position = new Vector3(timingNeedle.position.x, timingNeedle.position.y, timingNeedle.position.z * Notefield.instance.notePanelScaleMini);
            timeScore.transform.localScale = new Vector3(timeScore.transform.localScale.x / Notefield.instance.notePanelScaleMini, timeScore.transform.localScale.y, timeScore.transform.localScale.z);
        }
        // Read after the mini-mode adjustment, so the needle's travel range follows the scaled
        // note panel.
        needleMin = timingNeedle.position.z;
        if (GlobalVars.playerstate == state.singlegame) multiObjects.gameObject.SetActive(false);
        else if (GlobalVars.playerstate == state.netgame)
        {
            multiLobbyTitle.text = Lang.Str("game_multi_connecting");
            // In a network game the title first shows the connecting string; UpdateNetstats
            // overwrites it as soon as stats are available.
            UpdateNetstats();
        }
        timeScore.gameObject.SetActive(false);
        // The low-quality material is assigned first, then timingMaterial is re-read from the
        // renderer, so later colour writes go to whichever material is actually shown.
        if (GlobalVars.instance.lowQuality) timingNeedle.GetComponent<Renderer>().sharedMaterial = timingMaterialLowQuality;
        timingMaterial = timingNeedle.GetComponent<Renderer>().sharedMaterial;

        timingNeedle.gameObject.SetActive(false);
        timingNeedleBase.gameObject.SetActive(false);
        // Starting at 0 keeps the needle, guide and readout invisible until the first hit sets
        // timingAlpha to 1.
        timingAlpha = 0;
        textEvalEarlyZ = textEvalEarlyTop.transform.position.z;
        textEvalLateZ = textEvalLateTop.transform.position.z;
        // The loop's increment clause clears the matching player cell, so each pass blanks both
        // the rank and the player text at index i.
        for (int i = 0; i < multiLobbyRanks.Length; multiLobbyPlayers[i].text = string.Empty, i++) multiLobbyRanks[i].text = string.Empty;
        while (!RenderOptions.instance.startReady) yield return null;
        // With the menu at the top, the shared high score and title labels are shown and the local
        // label copies are hidden; otherwise the reverse. Each SetActive is guarded so only a real
        // change is written.
        if (Software.menuAtTop)
        {
            if (!GlobalVars.instance.gameplayHighScoreLabel.gameObject.activeSelf) GlobalVars.instance.gameplayHighScoreLabel.gameObject.SetActive(true);
            if (gameguiHighScoreLabelText.gameObject.activeSelf) gameguiHighScoreLabelText.gameObject.SetActive(false);
        }
        else
        {
            if (GlobalVars.instance.gameplayHighScoreLabel.gameObject.activeSelf) GlobalVars.instance.gameplayHighScoreLabel.gameObject.SetActive(false);
            if (!gameguiHighScoreLabelText.gameObject.activeSelf) gameguiHighScoreLabelText.gameObject.SetActive(true);
        }
        if (Software.menuAtTop)
        {
            if (!GlobalVars.instance.gameplayTitleLabel.gameObject.activeSelf) GlobalVars.instance.gameplayTitleLabel.gameObject.SetActive(true);
            if (gameguiScoreLabelText.gameObject.activeSelf) gameguiScoreLabelText.gameObject.SetActive(false);
        }
        else
        {
            if (GlobalVars.instance.gameplayTitleLabel.gameObject.activeSelf) GlobalVars.instance.gameplayTitleLabel.gameObject.SetActive(false);
            if (!gameguiScoreLabelText.gameObject.activeSelf) gameguiScoreLabelText.gameObject.SetActive(true);
        }
        DrawLifeMeter();
        yield return null;
    }

    /// <summary>
    /// Stamps the current time only on evalIndex and zeroes every other entry, so the new label
    /// restarts at full alpha while all others read as long expired and show alpha 0 on the next
    /// UpdateEvaluationTexts.
    /// </summary>
    public virtual void ShowEvaluation(int evalIndex, double thisAccuracy)
    {
        for (int i = 0; i < evalText.Length; i++)
        {
            double thisEvalStartTime = i == evalIndex ? PreciseTime.time : 0;
            evalShowStartTimes[i] = thisEvalStartTime;
        }
        evalText[evalIndex].color = evalText[evalIndex].color = new Color(evalText[evalIndex].color.r, evalText[evalIndex].color.g, evalText[evalIndex].color.b, 1);
        // Remembered for MoveNeedle, which picks the brighter guide alpha when the hit was within
        // the true-perfect window.
        lastHitWasTruePerfect = thisAccuracy <= GlobalVars.instance.timingPerfectTrue ? true : false;
    }

    /// <summary>
    /// Alpha = 1 − clamp(elapsed / evaluationTweenTime, 0, 1); for example, 0.415 s after a hit
    /// with 0.83 s tween time gives alpha 0.5.
    /// </summary>
    public virtual void UpdateEvaluationTexts()
    {
        for (int i = 0; i < evalText.Length; i++)
        {
            double thisTimePassed = (PreciseTime.time - evalShowStartTimes[i]) / evaluationTweenTime;
            thisTimePassed = Mathf.Clamp((float)thisTimePassed, 0, 1);
            float thisAlpha = Mathf.Lerp(1f, 0, (float)thisTimePassed);
            evalText[i].color = new Color(evalText[i].color.r, evalText[i].color.g, evalText[i].color.b, thisAlpha);
        }
    }

    /// <summary>
    /// Lowers alpha by 0.02 per frame, so a label at full alpha disappears in about 50 frames
    /// regardless of frame rate.
    /// </summary>
    public virtual IEnumerator HideEvaluation(int evalIndex)
    {
        while (evalText[evalIndex].color.a > 0)
        {
            float thisAlpha = evalText[evalIndex].color.a - 0.02f;
            Color newAlpha = evalText[evalIndex].color;
            newAlpha.a = thisAlpha;
            evalText[evalIndex].color = newAlpha;
            yield return null;
        }
    }

    /// <summary>
    /// Each call resets the visible time to 2 seconds, so messages arriving while one is shown
    /// extend it and are appended on a new line instead of replaying the slide.
    /// </summary>
    public virtual IEnumerator ShowSystemMessage(string displaystring)
    {
        systemMessageTimeRemaining = 2;
        systemMessageShown = true;
        if (systemMessageInProgress)
        {
            gameguiSystemMessage.text += "\n" + displaystring;
            yield break;
        }
        systemMessageInProgress = true;
        gameguiSystemMessage.text = displaystring;
        gameguiSystemMessage.gameObject.SetActive(true);
        // Places the text 1000 units right of its rest x; this offset pairs with the -1000 passed
        // to Helpers.TweenObjectX for the slide-in.
        gameguiSystemMessage.transform.localPosition = new Vector3(systemMessageInitialPosX + 1000, gameguiSystemMessage.transform.localPosition.y, gameguiSystemMessage.transform.localPosition.z);
        yield return StartCoroutine(Helpers.TweenObjectX(gameguiSystemMessage.transform, -1000, 0.2f, this));
        while (systemMessageTimeRemaining > 0)
        {
            gameguiSystemMessage.gameObject.SetActive(systemMessageShown);
            // time % 0.5 cycles from 0 to 0.5 every half second, so the colour flashes from white
            // toward red but only reaches the halfway blend.
            double gradientProgress = PreciseTime.time % 0.5f;
            gameguiSystemMessage.color = Color.Lerp(UnityEngine.Color.white, UnityEngine.Color.red, (float)gradientProgress);
            systemMessageTimeRemaining = systemMessageTimeRemaining - (float)PreciseTime.deltaTime;
            yield return null;
        }
        // Snaps back to the rest x before the exit tween, so the slide out always starts from the
        // same place.
        gameguiSystemMessage.transform.localPosition = new Vector3(systemMessageInitialPosX, gameguiSystemMessage.transform.localPosition.y, gameguiSystemMessage.transform.localPosition.z);
        yield return StartCoroutine(Helpers.TweenObjectX(gameguiSystemMessage.transform, -1000, 0.2f, this));
        gameguiSystemMessage.gameObject.SetActive(false);
        // Cleared only after the exit tween, so a message arriving during the slide-out is
        // appended to the text rather than starting a new run.
        systemMessageInProgress = false;
        systemMessageTimeRemaining = 0;
    }

    public virtual void Update()
    {
        // Order per frame: life meter, judgement fades, needle state and fade, needle and readout
        // placement, replay visibility, header, hint texts.
        UpdateLifeMeter();
        UpdateEvaluationTexts();
        if (RenderOptions.beatsElapsed >= 0 && !Notefield.beginnerMode)
        {
            timingNeedle.gameObject.SetActive(true);
            timingNeedleBase.gameObject.SetActive(true);
            // Linear fade: with timingFadeAfter = 1, timingAlpha goes from 1 to 0 in one second;
            // negative results are clamped to 0 on the next frame.
            if (timingAlpha > 0) timingAlpha = timingAlpha - (float)PreciseTime.deltaTime * (1 / timingFadeAfter);
            else timingAlpha = 0;
        }
        MoveNeedle();
        MoveTimeScore();
        // true when not in a replay; the HUD elements are shown only outside replays, and
        // SetActive is called only when that state differs.
        bool isReplay = !GlobalVars.replay;
        if (isReplay != gameguiElements.activeSelf) gameguiElements.SetActive(isReplay);
        DrawHeader();
        DrawEvalText();
    }

    /// <summary>
    /// Shows at most one of four hint texts, chosen by scroll direction (speed sign) and by whether
    /// the hit was earlier than -timingBad or later than +timingBad; hits inside the window, or a
    /// speed of 0, show none, and the hint timer still restarts.
    /// </summary>
    public virtual void TriggerEvalText()
    {
        textEvalTimeRem = textEvalTime;
        textEvalEarlyTop.gameObject.SetActive(false);
        textEvalLateTop.gameObject.SetActive(false);
        textEvalEarlyBot.gameObject.SetActive(false);
        textEvalLateBot.gameObject.SetActive(false);
        if (SongOptions.instance.speedNewMultiplier > 0 && inaccuracy < -GlobalVars.instance.timingBad) textEvalEarlyTop.gameObject.SetActive(true);
        else if (SongOptions.instance.speedNewMultiplier > 0 && inaccuracy > GlobalVars.instance.timingBad) textEvalLateTop.gameObject.SetActive(true);
        else if (SongOptions.instance.speedNewMultiplier < 0 && inaccuracy < -GlobalVars.instance.timingBad) textEvalEarlyBot.gameObject.SetActive(true);
        else if (SongOptions.instance.speedNewMultiplier < 0 && inaccuracy > GlobalVars.instance.timingBad) textEvalLateBot.gameObject.SetActive(true);
        // Needle-scaled offset of the hit, stored for reference; the needle's own target is set
        // separately in MoveNeedle(float).
        textEvalLastZ = -needleMin * inaccuracy;
    }

    /// <summary>
    /// Counts textEvalTimeRem down; once it is at or below 0 on entry, all four texts are hidden
    /// and nothing else is drawn that frame.
    /// </summary>
    public virtual void DrawEvalText()
    {
        if (textEvalTimeRem > 0) textEvalTimeRem = textEvalTimeRem - (float)PreciseTime.deltaTime;
        else if (textEvalTimeRem <= 0)
        {
            textEvalTimeRem = 0;
            textEvalEarlyTop.gameObject.SetActive(false);
            textEvalLateTop.gameObject.SetActive(false);
            textEvalEarlyBot.gameObject.SetActive(false);
            textEvalLateBot.gameObject.SetActive(false);
            return;
        }
        // t = remaining / total runs from 1 to 0, so alpha eases from textEvalAlpha at the trigger
        // down to 0; SmoothStep clamps t, so the frame where the remaining time goes slightly
        // negative still draws alpha 0.
        float newAlpha = Mathf.SmoothStep(0, textEvalAlpha, textEvalTimeRem / textEvalTime);
        textEvalEarlyTop.color = new Color(textEvalEarlyTop.color.r, textEvalEarlyTop.color.g, textEvalEarlyTop.color.b, newAlpha);
        newAlpha = Mathf.SmoothStep(0, textEvalAlpha, textEvalTimeRem / textEvalTime);
        textEvalEarlyBot.color = new Color(textEvalEarlyBot.color.r, textEvalEarlyBot.color.g, textEvalEarlyBot.color.b, newAlpha);
        newAlpha = Mathf.SmoothStep(0, textEvalAlpha, textEvalTimeRem / textEvalTime);
        textEvalLateTop.color = new Color(textEvalLateTop.color.r, textEvalLateTop.color.g, textEvalLateTop.color.b, newAlpha);
        newAlpha = Mathf.SmoothStep(0, textEvalAlpha, textEvalTimeRem / textEvalTime);
        textEvalLateBot.color = new Color(textEvalLateBot.color.r, textEvalLateBot.color.g, textEvalLateBot.color.b, newAlpha);
        if (!Notefield.beginnerMode)
        {
            // At the trigger, early texts sit at z -1 and late texts at z 1, and they ease back to
            // their resting z as the timer runs out; beginner mode leaves them where they are.
            float newPosZ = Mathf.SmoothStep(textEvalEarlyZ, -1, textEvalTimeRem / textEvalTime);
            textEvalEarlyTop.transform.position = new Vector3(textEvalEarlyTop.transform.position.x, textEvalEarlyTop.transform.position.y, newPosZ);
            newPosZ = Mathf.SmoothStep(textEvalEarlyZ, -1, textEvalTimeRem / textEvalTime);
            textEvalEarlyBot.transform.position = new Vector3(textEvalEarlyBot.transform.position.x, textEvalEarlyBot.transform.position.y, newPosZ);
            newPosZ = Mathf.SmoothStep(textEvalLateZ, 1, textEvalTimeRem / textEvalTime);
            textEvalLateTop.transform.position = new Vector3(textEvalLateTop.transform.position.x, textEvalLateTop.transform.position.y, newPosZ);
            newPosZ = Mathf.SmoothStep(textEvalLateZ, 1, textEvalTimeRem / textEvalTime);
            textEvalLateBot.transform.position = new Vector3(textEvalLateBot.transform.position.x, textEvalLateBot.transform.position.y, newPosZ);
        }
    }

    /// <summary>
    /// Top or bottom x placement of the percentage readout follows the scroll direction; a speed of
    /// exactly 0 uses the bottom position.
    /// </summary>
    public virtual void MoveTimeScore()
    {
        if (SongOptions.instance.speedNewMultiplier > 0) timeScore.transform.localPosition = new Vector3(timeScoreTopPosition, timeScore.transform.localPosition.y, timeScore.transform.localPosition.z);
        else timeScore.transform.localPosition = new Vector3(timeScoreBotPosition, timeScore.transform.localPosition.y, timeScore.transform.localPosition.z);
    }

    /// <summary>
    /// The layout counts as normal for positive speed, and altScreenDisplay inverts that; in the
    /// normal branch only rotations and anchors of difficulty, speed and multiplayer objects
    /// change, while the flipped branch also re-anchors the header.
    /// </summary>
    public virtual void ResetHeader()
    {
        bool normal = false;
        if (SongOptions.instance.speedNewMultiplier > 0) normal = true;
        if (GlobalVars.instance.altScreenDisplay) normal = !normal;
        float difficultyAngle = 24;
        float speedAngle = -64;
        if (normal)
        {
            gameguiHeader.localRotation = Quaternion.Euler(new Vector3(difficultyAngle, gameguiHeader.localRotation.eulerAngles.y, gameguiHeader.localRotation.eulerAngles.z));
            gameguiDifficulty.localRotation = Quaternion.Euler(new Vector3(difficultyAngle, gameguiDifficulty.localRotation.eulerAngles.y, gameguiDifficulty.localRotation.eulerAngles.z));
            gameguiDifficulty.anchorMin = new Vector2(gameguiDifficulty.anchorMin.x, 0.776f);
            gameguiDifficulty.anchorMax = new Vector2(gameguiDifficulty.anchorMax.x, 0.776f);
            gameguiSpeed.localRotation = Quaternion.Euler(new Vector3(difficultyAngle, gameguiSpeed.localRotation.eulerAngles.y, gameguiSpeed.localRotation.eulerAngles.z));
            gameguiSpeed.anchorMin = new Vector2(gameguiSpeed.anchorMin.x, 0.739f);
            gameguiSpeed.anchorMax = new Vector2(gameguiSpeed.anchorMax.x, 0.739f);
            multiObjects.anchorMin = new Vector2(multiObjects.anchorMin.x, 0.914f);
            multiObjects.anchorMax = new Vector2(multiObjects.anchorMax.x, 0.914f);
        }
        else
        {
            gameguiHeader.localRotation = Quaternion.Euler(new Vector3(difficultyAngle, gameguiHeader.localRotation.eulerAngles.y, gameguiHeader.localRotation.eulerAngles.z));
            gameguiHeader.anchorMin = new Vector2(gameguiHeader.anchorMin.x, 0.738f);
            gameguiHeader.anchorMax = new Vector2(gameguiHeader.anchorMax.x, 0.838f);
            gameguiDifficulty.localRotation = Quaternion.Euler(new Vector3(-difficultyAngle, gameguiDifficulty.localRotation.eulerAngles.y, gameguiDifficulty.localRotation.eulerAngles.z));
            gameguiDifficulty.anchorMin = new Vector2(gameguiDifficulty.anchorMin.x, 0.28f);
            gameguiDifficulty.anchorMax = new Vector2(gameguiDifficulty.anchorMax.x, 0.28f);
            gameguiSpeed.localRotation = Quaternion.Euler(new Vector3(-difficultyAngle, gameguiSpeed.localRotation.eulerAngles.y, gameguiSpeed.localRotation.eulerAngles.z));
            gameguiSpeed.anchorMin = new Vector2(gameguiSpeed.anchorMin.x, 0.325f);
            gameguiSpeed.anchorMax = new Vector2(gameguiSpeed.anchorMax.x, 0.325f);
            multiObjects.anchorMin = new Vector2(multiObjects.anchorMin.x, 0.24f);
            multiObjects.anchorMax = new Vector2(multiObjects.anchorMax.x, 0.24f);
        }
    }

    public virtual void SetTitleAndArtist()
    {
        // Labels are only overwritten with non-empty values, so a blank title or artist keeps the
        // previous text.
        if (!string.IsNullOrEmpty(RenderOptions.songTitleShort.ToString())) gameguiSongTitleText.text = RenderOptions.songTitleShort.ToString();
        if (!string.IsNullOrEmpty(RenderOptions.songArtist.ToString())) gameguiArtistText.text = RenderOptions.songArtist.ToString();
    }

    public virtual void OnDestroy()
    {
        // Cancels any pending Invoke calls registered under this method name on this component.
        CancelInvoke("SetTitleAndArtistLoop");
        if (instance == this) instance = null;
    }

    /// <summary>
    /// Each section compares against a cached previous value or the current text before assigning,
    /// so unchanged values cause no text rebuilds.
    /// </summary>
    public virtual void DrawHeader()
    {
        if (prevDifficultyDisplayed != Notefield.currentDifficultyDisplayed)
        {
            fourDigitHelper.Clear();
            fourDigitHelper.AppendNonAlloc(Notefield.currentDifficultyDisplayed);
            gameguiDifficultyText.text = fourDigitHelper.ToString();
            prevDifficultyDisplayed = Notefield.currentDifficultyDisplayed;
        }
        // A null from GetDifficultyText differs from any label text, so the label is assigned on
        // every such frame.
        if (gameguiDifficultyLabelText.text != GetDifficultyText()) gameguiDifficultyLabelText.text = GetDifficultyText();
        if (evaluation.newHighScore != prevNewHighScore)
        {
            // Scores are multiplied by 10 and padded by HelperMethods.FillZeros with width 5.
            gameguiHighScoreText.text = HelperMethods.FillZeros(5, (evaluation.newHighScore * 10));
            prevNewHighScore = evaluation.newHighScore;
        }
        if (gameguiHighScoreLabelText.text != Lang.Str("game_highscore"))
        {
            GlobalVars.instance.gameplayHighScoreLabel.text = Lang.Str("game_highscore");
            gameguiHighScoreLabelText.text = Lang.Str("game_highscore");
        }
        if (Evaluation.score != prevScore)
        {
            gameguiScoreText.text = HelperMethods.FillZeros(5, (Evaluation.score * 10));
            prevScore = Evaluation.score;
        }
        if (GlobalVars.playerstate == state.singlegame)
        {
            // When HelperMethods.Decrypt on the stored login returns true, the score label shows
            // the upper-cased player name; otherwise it shows the localized score label.
            if (HelperMethods.Decrypt(GlobalVars.playerLogin))
            {
                // The name is rewritten when nothing is cached yet or when something else has
                // changed the label text.
                if (prevPlayerName == null || gameguiScoreLabelText.text != prevPlayerName)
                {
                    prevPlayerName = GlobalVars.playerName.ToUpper();
                    GlobalVars.instance.gameplayTitleLabel.text = prevPlayerName;
                    gameguiScoreLabelText.text = prevPlayerName;
                }
            }
            else if (gameguiScoreLabelText.text != Lang.Str("game_score")) gameguiScoreLabelText.text = Lang.Str("game_score");
        }
        else if (GlobalVars.playerstate == state.netgame)
        {
            if (prevPlayerName == null || gameguiScoreLabelText.text != prevPlayerName)
            {
                prevPlayerName = GlobalVars.playerName.ToUpper();
                // In a network game the name goes to the shared title label when the menu is at
                // the top (unless the results panel is open), otherwise to the local score label;
                // either label is only switched on after startReady.
                if (Software.menuAtTop)
                {
                    if (!EvaluationGUI.instance.playerResults.gameObject.activeSelf)
                    {
                        if (!GlobalVars.instance.gameplayTitleLabel.gameObject.activeSelf && RenderOptions.instance.startReady) GlobalVars.instance.gameplayTitleLabel.gameObject.SetActive(true);
                        if (gameguiScoreLabelText.gameObject.activeSelf) gameguiScoreLabelText.gameObject.SetActive(false);
                        GlobalVars.instance.gameplayTitleLabel.text = prevPlayerName;
                    }
                }
                else
                {
                    if (GlobalVars.instance.gameplayTitleLabel.gameObject.activeSelf) GlobalVars.instance.gameplayTitleLabel.gameObject.SetActive(false);
                    if (!gameguiScoreLabelText.gameObject.activeSelf && RenderOptions.instance.startReady) gameguiScoreLabelText.gameObject.SetActive(true);
                    gameguiScoreLabelText.text = prevPlayerName;
                }
            }
        }
        // The speed is shown in quarter steps, floored: 1.5 becomes 6, and -0.3 becomes
        // floor(-1.2) = -2.
        int speedNewMultiplierRounded = Mathf.FloorToInt(SongOptions.instance.speedNewMultiplier * 4);
        if (speedNewMultiplierRounded != prevSpeedNewMultiplier)
        {
            fourDigitHelper.Clear();
            fourDigitHelper.AppendNonAlloc(speedNewMultiplierRounded);
            gameguiSpeedText.text = fourDigitHelper.ToString();
            prevSpeedNewMultiplier = speedNewMultiplierRounded;
        }
        if (gameguiSpeedLabelText.text != Lang.Str("game_speed")) gameguiSpeedLabelText.text = Lang.Str("game_speed");
        // The combo is visible from comboShowAfter upward, and during replays only when
        // hideAutoplayMessage is set.
        if (Evaluation.combo >= comboShowAfter && (GlobalVars.instance.hideAutoplayMessage || !GlobalVars.replay))
        {
            if (prevCombo != Evaluation.combo)
            {
                fourDigitHelper.Clear();
                fourDigitHelper.AppendNonAlloc(Evaluation.combo);
                gameguiComboText.text = fourDigitHelper.ToString();
                prevCombo = Evaluation.combo;
            }
            if (gameguiComboLabelText.text != Lang.Str("eval_combo")) gameguiComboLabelText.text = Lang.Str("eval_combo");
        }
        else
        {
            // Resetting prevCombo to 0 makes the next visible combo (always comboShowAfter or
            // more) write its text again.
            if (!string.IsNullOrEmpty(gameguiComboText.text)) { gameguiComboText.text = string.Empty; prevCombo = 0; }
            if (!string.IsNullOrEmpty(gameguiComboLabelText.text)) gameguiComboLabelText.text = string.Empty;
        }
        // GetQuitText also toggles the quit label's visibility, so it is called every frame even
        // when the text is unchanged.
        if (gameguiQuitText.text != GetQuitText()) gameguiQuitText.text = GetQuitText();
        if (GlobalVars.instance.bounceCombo) AnimateCombo();
    }

    public virtual void DrawNetstats()
    {
    }

    public virtual void UpdateNetScores()
    {
    }

    /// <summary>
    /// Rebuilds the multiplayer lobby list: it sorts a copy of playerNetStats by score, finds the
    /// local player's row in the sorted list, and fills up to five rows around it with coloured
    /// rank and name markup.
    /// </summary>
    public virtual void UpdateNetstats()
    {
        if (GlobalVars.playerstate != state.netgame) Debug.Log("GlobalVars.playerstate = " + GlobalVars.playerstate);
        else
        {
            if (multiLobbyTitle == null) Debug.Log("GameplayGUI | UpdateNetstats(): multiLobbyTitle is null!");
            // A count of 0 only logs, and the previous lobby rows stay as they were.
            if (playerNetStats.Count <= 0) Debug.Log("GameplayGUI | UpdateNetstats(): netStats array is null!");
            else
            {
                if (playerNetStats.Count > 0) multiLobbyTitle.text = string.Format(Lang.Str("game_multiplayers"), playerNetStats.Count);
                // Lobby objects are activated for indices below the player count, so with 3
                // players objects 0–2 are on and the rest off.
                for (int i = 0; i < multiLobbyObjects.Length; i++) multiLobbyObjects[i].SetActive(i <= playerNetStats.Count - 1);
                if (GlobalVars.replay) multiObjects.gameObject.SetActive(false);
                // The lobby shows at most five rows.
                int networkingHudPlayers = Mathf.Min(playerNetStats.Count, 5);
                List<string> copyStats = new List<string>();
                for (int i = 0; i < playerNetStats.Count; i++) copyStats.Add(playerNetStats[i]);
                List<string> sortedStats = new List<string>();
                // Insertion sort by descending score: each entry goes before the first entry with
                // a strictly lower score, so tied scores keep their arrival order; a missing or
                // unparsable score counts as 0.
                for (int i = 0; i < copyStats.Count; i++)
                {
                    string[] thisScoreArray = Helpers.SplitString("_", copyStats[i]);
                    float thisPlayerScore = 0;
                    if (thisScoreArray.Length > 0 && !float.TryParse(thisScoreArray[0], out thisPlayerScore)) thisPlayerScore = 0;
                    bool isInserted = false;
                    for (int j = 0; j < sortedStats.Count; j++)
                    {
                        // Once inserted, the remaining passes skip work; the list grows during
                        // this loop, but every later entry is skipped.
                        if (isInserted) continue;
                        string[] thisSortedScoreArray = Helpers.SplitString("_", sortedStats[j]);
                        float thisPlayerSortedScore = 0;
                        if (thisSortedScoreArray.Length > 0 && !float.TryParse(thisSortedScoreArray[0], out thisPlayerSortedScore)) thisPlayerSortedScore = 0;
                        if (thisPlayerScore > thisPlayerSortedScore)
                        {
                            sortedStats.Insert(j, copyStats[i]);
                            isInserted = true;
                        }
                    }
                    if (!isInserted) sortedStats.Add(copyStats[i]);
                }
                // Takes the local player's name from the unsorted list at position playerRank − 1,
                // so it can be matched in the sorted list below.
                for (int i = 0; i < playerNetStats.Count; i++)
                {
                    string thisName = HelperMethods.ParseNetStatName(playerNetStats[i], i + 1).ToUpper();
                    if (playerRank == i + 1 && localPlayerName != thisName) localPlayerName = thisName;
                }
                // Defaults to the last row when the local name is not found in the sorted list.
                int playerRankIndex = sortedStats.Count - 1;
                for (int i = 0; i < sortedStats.Count; i++)
                {
                    string thisCheckedName = HelperMethods.ParseNetStatName(sortedStats[i], i + 1).ToUpper();
                    if (localPlayerName == thisCheckedName) playerRankIndex = i;
                }
                int firstRankToShow = 0;
                // With more than five players, the five-row window keeps the local player visible.
                // For 8 players: index 4 shows rows 2–6, index 6 or 7 shows 3–7, index 0 or 1
                // shows 0–4.
                if (sortedStats.Count > 5)
                {
                    if (playerRankIndex == sortedStats.Count - 1) firstRankToShow = playerRankIndex - 4;
                    else if (playerRankIndex == sortedStats.Count - 2) firstRankToShow = playerRankIndex - 3;
                    else if (playerRankIndex == 0) firstRankToShow = playerRankIndex;
                    else if (playerRankIndex == 1) firstRankToShow = playerRankIndex - 1;
                    else firstRankToShow = playerRankIndex - 2;
                }
                if (firstRankToShow < 0) firstRankToShow = 0;
                for (int i = 0; i < networkingHudPlayers; i++)
                {
                    // firstRankToShow + i stays in range: the window start is at most Count − 5
                    // when Count > 5 and is 0 otherwise, while networkingHudPlayers is at most
                    // Count.
                    string lobbyPlayerName = HelperMethods.ParseNetStatName(sortedStats[firstRankToShow + i], firstRankToShow + i + 1).ToUpper();
                    lobbyNetRankString.Clear();
                    lobbyNetPlayerString.Clear();
                    lobbyNetRankString.Append("<color=#");
                    lobbyNetPlayerString.Append("<color=#");
                    // The local player's rank and name use palette colour 2, others colour 0,
                    // wrapped in TextMeshPro colour tags.
                    if (localPlayerName == lobbyPlayerName)
                    {
                        lobbyNetRankString.Append(Helpers.RGBToHex(colorPalette[2]));
                        lobbyNetPlayerString.Append(Helpers.RGBToHex(colorPalette[2]));
                    }
                    else
                    {
                        lobbyNetRankString.Append(Helpers.RGBToHex(colorPalette[0]));
                        lobbyNetPlayerString.Append(Helpers.RGBToHex(colorPalette[0]));
                    }
                    lobbyNetRankString.Append(">");
                    lobbyNetPlayerString.Append(">");
                    lobbyRank = firstRankToShow + i + 1;
                    lobbyNetRankString.Append("<mspace=44>");
                    // Ranks are zero-padded to the digit count of the player total: with 12
                    // players rank 3 shows as "03".
                    if (playerNetStats.Count >= 100) lobbyNetRankString.Append(lobbyRank.ToString("000"));
                    else if (playerNetStats.Count >= 10) lobbyNetRankString.Append(lobbyRank.ToString("00"));
                    else lobbyNetRankString.Append(lobbyRank.ToString("0"));
                    lobbyNetRankString.Append("</mspace>");
                    lobbyNetRankString.Append("</color>");
                    lobbyNetPlayerString.Append(lobbyPlayerName);
                    lobbyNetPlayerString.Append("</color>");
                    multiLobbyRanks[i].text = lobbyNetRankString.ToString();
                    multiLobbyPlayers[i].text = lobbyNetPlayerString.ToString();
                }
            }
        }

    }

    /// <summary>
    /// Returns the quit or demo hint and toggles the quit label to match; the hint shows while back
    /// is held (or after a pro fail in a network game) with holdBackToQuit on, outside autoplay and
    /// with no active fade.
    /// </summary>
    public virtual string GetQuitText()
    {
        if (GlobalVars.instance.holdBackToQuit && (InputOptions.instance.backHeldFor > 0 || (Evaluation.proFail && GlobalVars.playerstate == state.netgame)) && !GlobalVars.autoplay && !(Fader.instance.fadeAmount > 0))
        {
            quitText = string.Format(Lang.Str("game_holdtoquit"), "<sprite=91>");
            // Seconds left in the free-cancel window: the configured grace plus the first note's
            // time, minus the time since the game started.
            float timeToFreeCancel = (float)(GlobalVars.instance.timeToFreeCancel + Notefield.instance.firstNoteSec - RenderOptions.instance.GetTimeSinceGameStart());
            bool hasGracePeriod = GlobalVars.gracesRemaining > 0;
            hasGracePeriod = true;
            // Shows the remaining grace time while the window plus the current hold time still
            // exceeds holdQuitTime; otherwise, outside free play, it warns about the credits that
            // will be lost.
            if (timeToFreeCancel + InputOptions.instance.backHeldFor > GlobalVars.instance.holdQuitTime && hasGracePeriod != false)
            {
                // Splits the seconds into whole and fractional parts: 3.25 gives 3 and 250, shown
                // as 3.250 with monospaced digits.
                int mins = Mathf.FloorToInt(timeToFreeCancel);
                int milliseconds = Mathf.FloorToInt((timeToFreeCancel % 1) * 1000);
                // Caps the fractional part so the three-digit field never shows four digits.
                if (milliseconds >= 1000) milliseconds = 0;
                string calcTime = "<mspace=45>" + mins + "</mspace><size=-15>.<mspace=33>" + milliseconds.ToString("000") + "</mspace></size>";
                quitText += "\n" + Lang.Str("game_gracetimeremaining", calcTime);
            }
            else if (!GlobalVars.instance.freePlay) quitText += "\n" + Lang.Str("game_losecredits", song.GetCreditsRequired());
            if (!gameguiQuitText.gameObject.activeSelf) gameguiQuitText.gameObject.SetActive(true);
        }
        else if (GlobalVars.autoplay && !GlobalVars.instance.hideAutoplayMessage)
        {
            quitText = Lang.Str("game_demonstration");
            if (!gameguiQuitText.gameObject.activeSelf) gameguiQuitText.gameObject.SetActive(true);
        }
        else
        {
            if (gameguiQuitText.gameObject.activeSelf) gameguiQuitText.gameObject.SetActive(false);
            quitText = string.Empty;
        }
        return quitText;
    }

    /// <summary>
    /// The frame-based pulse depends on frame rate: 1.5 → 1.35 → 1.215 → 1.09 → 0.98, then snaps to
    /// 1 on the next frame, so the last shrink step can briefly go below 1.
    /// </summary>
    public virtual void AnimateCombo()
    {
        if (newCombo)
        {
            comboNewSize = comboPulseAmount;
            newCombo = false;
        }
        else
        {
            if (comboNewSize > 1) comboNewSize *= comboPulseSpeed;
            else comboNewSize = 1;
        }
        gameguiCombo.localScale = Vector3.one * comboNewSize;
    }

    /// <summary>
    /// Beginner and pro modes return fixed names; otherwise it scans thresholds from the highest
    /// index down and takes the first one the displayed difficulty reaches (with thresholds 0, 5,
    /// 10, difficulty 7 picks index 1), so thresholds must ascend and a value below all of them
    /// returns null.
    /// </summary>
    public virtual string GetDifficultyText()
    {
        string r = null;
        if (Notefield.beginnerMode) r = Notefield.instance.difficultyBeginnerName;
        else if (GlobalVars.instance.proMode) r = Notefield.instance.difficultyProName;
        else
        {
            for (int i = Notefield.instance.difficultyThresholds.Length - 1; i >= 0; i--)
                if (Notefield.currentDifficultyDisplayed >= Notefield.instance.difficultyThresholds[i]) { r = Notefield.instance.difficultyNamesShort[i]; break; }
        }
        return r;
    }

    /// <summary>
    /// Called once from Start; rotation and the shader's life UV band are chosen by scroll
    /// direction, and the bottom layout (speed 0 or negative) uses a band shifted higher on the
    /// texture.
    /// </summary>
    public virtual void DrawLifeMeter()
    {
        if (SongOptions.instance.speedNewMultiplier > 0)
        {
            float rot = lifePanelRotation.x;
            lifePanelTrans.localRotation = Quaternion.Euler(new Vector3(lifePanelTrans.localRotation.eulerAngles.x, lifePanelTrans.localRotation.eulerAngles.y, rot));
            lifePanelMaterial.SetFloat("_UVLifeStartY", 0.11f);
            lifePanelMaterial.SetFloat("_UVLifeEndY", 0.735f);
        }
        else
        {
            float rot = lifePanelRotation.y;
            lifePanelTrans.localRotation = Quaternion.Euler(new Vector3(lifePanelTrans.localRotation.eulerAngles.x, lifePanelTrans.localRotation.eulerAngles.y, rot));
            lifePanelMaterial.SetFloat("_UVLifeStartY", 0.385f);
            lifePanelMaterial.SetFloat("_UVLifeEndY", 0.9f);
        }
    }

    public virtual void UpdateLifeMeter()
    {
        // life is normalized to 0–1 by lifeMaximum before it goes to the shader.
        life = RenderOptions.instance.life / GlobalVars.instance.lifeMaximum;
        lifePanelMaterial.SetFloat("_Life", life);
        // Higher life gives a larger sub-pulse: life 0.5 gives sublifeMax 0.16, and at 3.25 beats
        // elapsed sublife = 0.25 × 0.16 = 0.04; before the first beat the fraction is negative and
        // Lerp clamps it to 0.
        sublifeMax = Mathf.Lerp(sublifeRange.x, sublifeRange.y, life);
        sublife = Mathf.Lerp(0, sublifeMax, (float)(RenderOptions.beatsElapsed % 1));
        lifePanelMaterial.SetFloat("_SubLife", sublife);
    }

    /// <summary>
    /// Called for each new hit: it writes the signed percentage readout, sets the needle target,
    /// and restarts its glide from the current z; -1 is the one value that leaves timingAlpha
    /// unchanged instead of raising it to 1.
    /// </summary>
    public virtual void MoveNeedle(float newInaccuracy)
    {
        if (Notefield.beginnerMode) return;
        needleLastPosition = timingNeedle.position.z;
        // For example, -0.123 rounds to -12 and shows "-12%", while 0.05 shows "+5%"; zero gets a
        // plus sign.
        int newInaccuracyPercent = Mathf.RoundToInt(newInaccuracy * 100);
        inaccuracyPositive = ((newInaccuracyPercent >= 0) ? 1 : 0) != 0;
        if (inaccuracyPositive) timeScore.text = "<mspace=0.35>+" + newInaccuracyPercent.ToString("F0") + "<size=-1.5>%</size></mspace>";
        else timeScore.text = "<mspace=0.35>" + newInaccuracyPercent.ToString("F0") + "<size=-1.5>%</size></mspace>";
        timeScore.gameObject.SetActive(true);
        // Clamps the magnitude to 0–1 and restores the sign, then the target is the negated value,
        // so an inaccuracy of 1.4 puts the needle at z = needleMin × -1.
        needleRange = Mathf.InverseLerp(0, 1, Mathf.Abs(newInaccuracy));
        if (newInaccuracy < 0) needleRange *= -1;
        needleInaccuracy = -needleRange;
        needleTimePassed = 0;
        if (newInaccuracy != -1) timingAlpha = 1;
    }

    /// <summary>
    /// Per-frame needle draw: it blends the track colour a quarter of the way toward
    /// needleColorBase, fades the needle, guide and readout by timingAlpha, and glides the needle
    /// toward its target.
    /// </summary>
    public virtual void MoveNeedle()
    {
        if (Notefield.beginnerMode) return;
        Color colorBase = new Color();
        Color colorLow = new Color();
        float lowerAlphaMultiplier = 1f / 4f;
        // Without a Track instance the base colour stays all zero before
        // HelperMethods.BrightestColor is applied.
        if (Track.instance != null) colorBase = Color.Lerp(new Color(Track.instance.trackColor.r, Track.instance.trackColor.g, Track.instance.trackColor.b, 1), needleColorBase, lowerAlphaMultiplier);
        colorBase = HelperMethods.BrightestColor(colorBase);
        colorLow = Color.Lerp(colorBase, new Color(colorBase.r, colorBase.g, colorBase.b, 0), 1 - needleAlpha);
        colorLow.a = timingAlpha * needleAlpha;
        // The guide fades faster or slower than the needle depending on needleGuideSpeedMult as
        // the exponent, and is scaled by the true-perfect alpha when the last hit was true
        // perfect.
        float guideAlpha = Mathf.Pow(timingAlpha, needleGuideSpeedMult) * ((lastHitWasTruePerfect == false) ? (needleGuideAlpha) : (needleGuideAlphaTruePerfect));
        timingNeedleBaseImage.color = new Color(timingNeedleBaseImage.color.r, timingNeedleBaseImage.color.g, timingNeedleBaseImage.color.b, guideAlpha);
        timingMaterial.color = colorLow;
        colorBase.a = timingAlpha * 1f;
        float timeScoreAlpha = colorBase.a * timeScoreMultiple;
        timeScore.color = new Color(timeScore.color.r, timeScore.color.g, timeScore.color.b, timeScoreAlpha);
        needleTimePassed = needleTimePassed + (float)PreciseTime.deltaTime;
        // t = 1 − needleTime / elapsed, clamped by Lerp: with needleTime 0.1 the needle holds
        // still for the first 0.1 s, is halfway at 0.2 s, and approaches the target over time
        // without quite reaching it.
        float newPosZ = Mathf.Lerp(needleLastPosition, needleMin * needleInaccuracy, 1 - (needleTime / needleTimePassed));
        timingNeedle.position = new Vector3(timingNeedle.position.x, timingNeedle.position.y, newPosZ);
    }

    /// <summary>
    /// Adds the top or bottom label offset to the height, which RelativeRect then scales as the y
    /// coordinate.
    /// </summary>
    public virtual Rect RelativeLabelRect(Rect oldRect)
    {
        if (SongOptions.instance.speedNewMultiplier > 0) oldRect.height += menuLabelTopPosition;
        else oldRect.height += menuLabelBotPosition;
        return RelativeRect(oldRect);
    }

    public virtual Rect RelativeItemRect(Rect oldRect)
    {
        if (SongOptions.instance.speedNewMultiplier > 0) oldRect.height += menuItemTopPosition;
        else oldRect.height += menuItemBotPosition;
        return RelativeRect(oldRect);
    }

    /// <summary>
    /// Returns a zero-size rect at x = width × scaled screen width + x and y = height × scaled
    /// screen height + y, both at a 9:16 aspect, so width and height act as scale factors, not
    /// sizes.
    /// </summary>
    public virtual Rect RelativeRect(Rect oldRect)
    {
        Rect resultRect = new Rect();
        resultRect.x = oldRect.width * SetCameraToAspectRatio.GetScaledScreenWidth(9f, 16f);
        resultRect.x += oldRect.x;
        resultRect.y = oldRect.height * SetCameraToAspectRatio.GetScaledScreenHeight(9f, 16f);
        resultRect.y += oldRect.y;
        resultRect.width = 0;
        resultRect.height = 0;
        return resultRect;
    }

    public virtual void Main()
    {
    }
}

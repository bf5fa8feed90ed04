/*
 * Drives the song-selection screen's on-screen elements: song detail views, the unlock list
 * window, the coin prompt bubble with its mascot, sort banners, multiplayer lobby text and
 * countdown, and high-score rows. Start captures layout positions and picks the mobile variants of
 * shared widgets, while Update runs every frame to refresh the coin bubble, the mode header and,
 * in multiplayer states, the countdown. Most data comes from the SongInfo on the "Game Settings"
 * object, which LoadScripts caches in song and which other methods read, together with static
 * state on GlobalVars and SongSelect. Song views are created through coroutines, and later calls
 * wait on fields those coroutines set, such as redemptionView and clearUnlockItemsComplete.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using StringBuilderExtensionMethods;

[System.Serializable]
public class SongSelectGUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points at this object, so a newer
    /// copy's reference is not wiped.
    /// </summary>
    [System.NonSerialized]
    public static SongSelectGUI instance;

    bool buttonDown;
    button buttonType;
    Color scoreColor;
    public Rect songinfoPosition;
    public int optionsSelection = -1;

    public GameObject redemptionButton;
    public GameObject machineCredits;
    public GameObject machineCoins;
    public GameObject machineCoinsPerCredit;
    TextMesh machineCreditsMesh;
    TextMesh machineCoinsMesh;
    TextMesh machineCoinsPerCreditMesh;

    public Transform textBubble;
    public UnityEngine.UI.Image textBubbleGraphic;
    public TextMeshProUGUI textBubbleTitleMesh;
    public TextMeshProUGUI textBubbleCoinsMesh;
    public TextMeshProUGUI versionInfo;
    public float showTextBubbleFor = 10f;
    /// <summary>
    /// Seconds the coin bubble has left on screen; counts down by frame time, and values above
    /// showTextBubbleFor minus textBubbleAnimateFor mean the bubble is still sliding in.
    /// </summary>
    float showTextBubbleRem;
    public float textBubbleAnimateFor = 0.5f;
    /// <summary>
    /// Two slots, both filled with the same start position in Start; bubbleDirection chooses which
    /// slot the animation reads.
    /// </summary>
    public Vector3[] textBubbleOriginalPosition;
    public Transform textBubbleBodyText;
    public float textBubbleTravelDistance = 1800f;
    public float mascotTravelDistance = 500f;
    /// <summary>
    /// Mascot rest positions, indexed like textBubbleOriginalPosition and filled in Start.
    /// </summary>
    Vector3[] mascotOriginalPosition = new Vector3[2];

    public Transform scoreBackground;
    public Transform multiplayerInfo;
    public Transform highScoreLoading;
    public Transform highScoreCommon;
    public TextMeshProUGUI[] highScoreRanks;
    public TextMeshProUGUI[] highScoreNames;
    public TextMeshProUGUI[] highScoreValues;
    public TextMeshProUGUI[] highScorePercentages;
    public TextMeshProUGUI textMultiLabel;
    public TextMeshProUGUI textMultiRoom;
    public GameObject textMultiHoldJoin;
    public GameObject textMultiHoldJoinArcade;
    public GameObject textMultiHoldJoinMobile;
    public TextMeshProUGUI textMultiWaiting;
    public TextMeshProUGUI textMultiTimeRemaining;
    public TextMeshProUGUI textMultiTimeRemainingLabel;
    public GameObject textMultiInfo;
    public GameObject textMultiSkip;
    public GameObject[] textMultiSkipPlatforms;
    public GameObject textNetlobbyInfo;
    public GameObject textMultiCountdown;
    public GameObject textMultiConnecting;
    /// <summary>
    /// Base local Y of the countdown text, read in LoadScripts; GetCountdownOffset and ChangeInfo
    /// build countdown positions from it.
    /// </summary>
    float countdownPosition;
    /// <summary>
    /// Palette indexed by position: 0 is the default text colour, 1 and 2 go to the score helpers,
    /// 3 and 4 to song views, and 5 is the low-time countdown colour, so the array needs at least
    /// six entries.
    /// </summary>
    public Color[] textColor;
    public Canvas overlayCanvas;

    public Transform neonMascot;
    public GameObject smallSort;
    public GameObject largeSort;
    public GameObject[] smallSortObjects;
    public GameObject[] largeSortObjects;
    public TextMeshProUGUI modeText;
    public TextMeshPro creditsPerSong;
    public TextMeshPro creditsPerSongShadow;
    public TextMeshPro mobileStandardECoins;
    public TextMeshPro mobileStandardNCoins;
    public TextMeshPro mobilePremiumECoins;
    public GameObject arcadeCoinsRequired;
    public GameObject mobileCoinsRequired;
    public GameObject mobileStandardCoins;
    public GameObject mobilePremiumCoins;
    public GameObject mobileFreeCoins;

    public GameObject GameSettings;
    SongInfo song;
    SongInfo globalSong;

    public GameObject songViewPrefab;
    public Transform songViewsParent;
    public Camera songViewCamera;
    public UISongView redemptionView;

    /// <summary>
    /// Rebuilt by InitializeSongViews; most methods here read and write only the first entry.
    /// </summary>
    public List<UISongView> songViews;
    public List<UISongView> originalSongViews;
    int lastSelectedViewID;

    public GameObject arcadeSortInstructions;
    public GameObject unlockDisplay;
    public TextMeshProUGUI unlockSongsAvailable;
    public TextMeshProUGUI unlockSongsCount;
    public GameObject unlockLoginPrompt;
    public GameObject unlockDisplayArcade;
    public RectTransform freeSongButton;
    public RectTransform freeSongButtonDisplay;
    public RectTransform unlockDisplayArcadeAnchor;
    public TextMeshProUGUI unlockSongsAvailableArcade;
    public TextMeshProUGUI unlockSongsCountArcade;
    public GameObject unlockLoginPromptArcade;
    public GameObject unlockCodePromptArcade;

    // multiple song views view overlay
    public GameObject unlockWindow;
    /// <summary>
    /// Captured in Start; ShowUnlockWindow resets to it before each slide, so opening the window
    /// more than once does not drift.
    /// </summary>
    Vector3 unlockWindowInitialPos;
    /// <summary>
    /// Guards the show and hide coroutines so only one slide runs at a time.
    /// </summary>
    bool unlockWindowAnimating = false;
    public TextMeshProUGUI unlockWindowSongsCount;

    // individual song view overlay
    public UISongInfoDisplay songInfoWindow;
    public GenericWindow songInfoWindowControl;

    // multiplayer info
    public RectTransform topUIElements;
    public GameObject multiplayerSummary;

    /// <summary>
    /// Sized by ClearUnlockItems to the total song count and filled slot by slot by AddUnlockItem.
    /// </summary>
    public UnlockItem[] unlockItems = new UnlockItem[0];
    public UnlockItem unlockItemPrefab;
    public Transform unlockWindowContent;
    /// <summary>
    /// x is the height of one unlock row and y the gap under it, so each row uses x + y units (130
    /// with the defaults).
    /// </summary>
    public Vector2 unlockSpacing = new Vector2(120f, 10f);
    /// <summary>
    /// Slot that the next AddUnlockItem call fills; reset to 0 by ClearUnlockItems.
    /// </summary>
    int nextUnlockID = 0;
    public RectTransform unlockContentRect;
    /// <summary>
    /// Set once ClearUnlockItems has allocated the array; AddUnlockItem waits on it.
    /// </summary>
    bool clearUnlockItemsComplete = false;


    //Multiplayer Summary
    public TextMeshProUGUI multiplayerSummaryPlayersArcade;
    public TextMeshProUGUI multiplayerSummaryPlayersMobile;
    public TextMeshProUGUI multiplayerSummaryPlayers;
    /// <summary>
    /// Reused buffer for the player-count line, cleared before each write.
    /// </summary>
    StringBuilder multiQuickJoinText = new StringBuilder(40);
    /// <summary>
    /// Set by UpdateLobbyDisplay when any lobby is active; ChangeInfo uses it to show the
    /// hold-to-join hint in song select only.
    /// </summary>
    bool holdToJoinGameAvailable = false;

    /// <summary>
    /// Raised for one frame by each new ShowSortImage run so any older run still going sees it and
    /// stops.
    /// </summary>
    public bool newSortAnimation = false;
    public float sortTransInitialPos;
    /// <summary>
    /// Values from the last frame; ShowEnterCoinsBubble rebuilds the coin icons only when the
    /// credit count or the gold requirement changes.
    /// </summary>
    int prevCreditsRequired;
    int prevCoinsNeeded;
    int prevCreditsNeeded;

    /// <summary>
    /// True while the bubble was visible, so the mascot hide animation starts once on the frame the
    /// bubble goes away and not every frame.
    /// </summary>
    bool textBubbleWasShown = false;
    bool prevRequiresGold;

    /// <summary>
    /// Index into the saved bubble and mascot positions: 0 when hiding the mascot, 1 while the
    /// bubble is shown.
    /// </summary>
    int bubbleDirection;

    /// <summary>
    /// Reset each frame by ChangeInfo and set by ChangeMultiTimeRemaining once the danger colour is
    /// applied.
    /// </summary>
    bool dangerColorSet = false;
    /// <summary>
    /// Clamped countdown value from the previous frame; used to skip rebuilding the text when
    /// nothing changed and to detect a timer that stays at zero.
    /// </summary>
    float lastTime = 0;
    /// <summary>
    /// Runs before Start, so the singleton and the info window's hidden state are ready for other
    /// objects' Start calls.
    /// </summary>
    public virtual void Awake()
    {
        // Last object to wake wins the static reference.
        instance = this;
        scoreBackground.gameObject.SetActive(true);
        songInfoWindow.gameObject.SetActive(false);
        textMultiRoom.text = string.Empty;
        textMultiRoom.color = textColor[0];
        songinfoPosition = new Rect(songinfoPosition.x, songinfoPosition.y, songinfoPosition.width, songinfoPosition.height);
        // A value of -1 means no option row is selected.
        optionsSelection = -1;
    }

    /// <summary>
    /// Opens the detail window for the song selected in SongSelect; nothing happens while
    /// SongSelect has its controls locked.
    /// </summary>
    public virtual void ShowSongInfoWindow()
    {
        if (!SongSelect.instance.controlLock)
        {
            // selectedID is stored encoded and must be decoded to get the song index that
            // ShowSongInfo expects.
            ShowSongInfo(HelperMethods.Decrypt(SongSelect.instance.selectedID));
            songInfoWindowControl.Show();
        }
    }

    /// <summary>
    /// Closes any open netlobby unlock confirmation along with the window, so a popup is not left
    /// over a closed window.
    /// </summary>
    public virtual void HideSongInfoWindow()
    {
        UIConfirmPopupController.Hide(UIConfirmPopup.ConfirmType.UnlockSelectionNetlobby, true);
        songInfoWindowControl.Hide();
    }

    /// <summary>
    /// Opens the detail window for the song whose unique name matches newSongName; used when
    /// returning from evaluation with a song to show.
    /// </summary>
    public virtual System.Collections.IEnumerator ShowSongInfoWindow(string newSongName)
    {
        if (!SongSelect.instance.controlLock)
        {
            SongInfo showSong = null;

            // Scans every original transform without stopping early, so if two share a name, the
            // last match is shown.
            for (int i = 0; i < SongSelect.instance.originalSongTransforms.Count; i++)
            {
                // Match with the original transform from GlobalVars to make sure we get a SongInfo that has all values parsed from JSON already
                if (SongSelect.instance.originalSongTransforms[i].GetComponent<SongInfo>().GetUniqueName() == newSongName)
                {
                    showSong = SongSelect.instance.originalSongTransforms[i].GetComponent<SongInfo>();
                }
            }

            // Localize first before populating
            songInfoWindow.Localize(
                Lang.Str("mob_unlock_unlocked"),
                Lang.Str("mob_unlock_songnext"),
                Lang.Str("mob_unlock_songrequirement"),
                Lang.Str("mob_buytrack_pack")
            );

            // Purchase popup
            UIConfirmPopupController.LocalizeAll(
                Lang.Str("mob_confirmdialog_item"),
                Lang.Str("mob_confirmdialog_itemprice"),
                Lang.Str("mob_morecoinsneeded")
            );

            // An unknown name leaves showSong null, and the window stays closed.
            if (showSong != null)
            {
                // Here a song with no level lock passes 0, whereas SetSongView passes -1 for the
                // same case.
                int levelLock = showSong.levelLock == null ? 0 : showSong.levelLock.level;
                // Only the first unlock condition is shown; its index looks up the condition table
                // on GlobalVars.
                string scoreLock = showSong.unlockConditions.Count <= 0 ? string.Empty : GlobalVars.instance.scoreUnlockConditions[showSong.unlockConditions[0]].conditionTitle;
                // The difficulty name is empty when there are no conditions or when no Notefield
                // exists in the scene.
                string scoreDifficulty = showSong.unlockConditions.Count > 0 && Notefield.instance != null ? Notefield.instance.GetNameForDiff(GlobalVars.instance.scoreUnlockConditions[showSong.unlockConditions[0]].difficulty) : string.Empty;
                float scorePercentage = showSong.unlockConditions.Count <= 0 ? 0 : GlobalVars.instance.scoreUnlockConditions[showSong.unlockConditions[0]].percent;

                // Waits frame by frame until the banner sprite is assigned, since PopulateDisplay
                // needs it; the coroutine keeps waiting for as long as the banner stays null.
                while (showSong.banner == null)
                {
                    yield return null;
                }

                songInfoWindow.PopulateDisplay(
                    showSong.GetUniqueName(),
                    showSong.GetLongTitle(),
                    showSong.artist.ToString(),
                    showSong.genre.ToString(),
                    showSong.bio.ToString(),
                    showSong.IsAnUnlockable(),
                    showSong.IsUnlocked(GlobalVars.playerLevel),
                    showSong.banner,
                    levelLock,
                    scoreLock,
                    scoreDifficulty,
                    scorePercentage,
                    showSong.itunes.ToString(),
                    showSong.applemusic.ToString(),
                    showSong.amazon.ToString(),
                    showSong.spotify.ToString(),
                    showSong.beatport.ToString(),
                    showSong.bandcamp.ToString(),
                    showSong.googleplaymusic.ToString(),
                    showSong.GetSongPacks()
                );

                songInfoWindowControl.Show();
            }
        }
    }

    /// <summary>
    /// Entry point for the open button; it ignores presses while a slide is running or controls are
    /// locked.
    /// </summary>
    public virtual void ShowUnlockWindowStart()
    {
        if (!unlockWindowAnimating && !SongSelect.instance.controlLock)
        {
            StartCoroutine(ShowUnlockWindow());
        }
    }

    public virtual void HideUnlockWindowStart()
    {
        if (!unlockWindowAnimating)
        {
            StartCoroutine(HideUnlockWindow());
        }
    }

    /// <summary>
    /// Puts the window 2000 units below its saved position, activates it, then tweens it up by 2000
    /// over 0.2 seconds back to where it was.
    /// </summary>
    public virtual System.Collections.IEnumerator ShowUnlockWindow()
    {
        unlockWindowAnimating = true;
        unlockWindow.transform.localPosition = unlockWindowInitialPos;
        float y = unlockWindow.transform.localPosition.y;
        Vector3 position = unlockWindow.transform.localPosition;
        position.y = y - 2000;
        unlockWindow.transform.localPosition = position;
        unlockWindow.SetActive(true);
        yield return StartCoroutine(Helpers.TweenObjectY(unlockWindow.transform, 2000, 0.2f, this));
        unlockWindowAnimating = false;
    }

    /// <summary>
    /// Tweens down by 2000 and deactivates only after the slide ends, so the window stays visible
    /// while moving.
    /// </summary>
    public virtual System.Collections.IEnumerator HideUnlockWindow()
    {
        unlockWindowAnimating = true;
        yield return StartCoroutine(Helpers.TweenObjectY(unlockWindow.transform, -2000, 0.2f, this));
        unlockWindow.SetActive(false);
        unlockWindowAnimating = false;
    }

    /// <summary>
    /// Builds two lines: a localized last-update line, then the localized version followed by the
    /// machine name and the default high-score name in parentheses.
    /// </summary>
    public virtual string GetVersionInfo()
    {
        StringBuilder sb = new StringBuilder();
        System.DateTime lastUpdateTime = LogManager.GetLastUpdateTime();
        // The month number is padded to two digits to form the key, so month 3 gives the
        // "serv_month03" string.
        string month = Lang.Str("serv_month" + lastUpdateTime.Month.ToString("00"));
        string createdTime = month + " " + lastUpdateTime.ToString("dd, yyyy");
        sb.Append(string.Format(Lang.Str("select_version_lastupdate"), createdTime));
        sb.Append("\n");
        sb.Append(string.Format(Lang.Str("title_version"), BundleVersionCheck.GetLocalVersion()));
        sb.Append(" ");
        sb.Append("-");
        sb.Append(" ");
        sb.Append(System.Environment.MachineName);
        sb.Append(" ");
        sb.Append("(");
        sb.Append(GlobalVars.defaultHighScoreName);
        sb.Append(")");
        return sb.ToString();
    }


    /// <summary>
    /// Instantiates a song view, adds it to songViews and fills it from the song; after one frame
    /// the new view is hidden.
    /// </summary>
    public virtual IEnumerator MakeSongView(Transform songTransform)
    {
        UISongView addedSongView = (UISongView)Instantiate(songViewPrefab).GetComponent(typeof(UISongView));
        songViews.Add(addedSongView);
        // Index of the view just added; SetSongView is given it, but that method always fills the
        // first view.
        int index = songViews.Count - 1;
        addedSongView.Initialize(songViewCamera, songViewsParent);
        SongInfo l_song = songTransform.GetComponent<SongInfo>();
        SetSongView(index, l_song);
        // Waits a frame so the view's own startup runs before it is deactivated.
        yield return null;
        songViews[index].SetActive(false);
    }


    /// <summary>
    /// Starts a fresh view list and shows the loading placeholder in place of the score rows until
    /// SetSongViewScore or ShowHighScores switches them back.
    /// </summary>
    public virtual IEnumerator InitializeSongViews()
    {
        songViews = new List<UISongView>();
        highScoreCommon.gameObject.SetActive(false);
        highScoreLoading.gameObject.SetActive(true);

        yield return StartCoroutine(InitializeRedemptionView());
    }


    /// <summary>
    /// Creates the redemption view once; Start and SpinReady wait until this field is non-null.
    /// </summary>
    public virtual IEnumerator InitializeRedemptionView()
    {
        // If it exists, don't make a new one.
        if (redemptionView == null)
        {
            redemptionView = (UISongView)Instantiate(songViewPrefab).GetComponent(typeof(UISongView));
            redemptionView.Initialize(songViewCamera, songViewsParent);
            yield return null;
            redemptionView.SetActive(false);
        }
    }


    /// <summary>
    /// The redemption view takes priority; otherwise the first active song view is returned, or
    /// null if none is active.
    /// </summary>
    public virtual UISongView GetActiveSongView()
    {
        if (redemptionView.IsActive())
        {
            return redemptionView;
        }

        for (int i = 0; i < songViews.Count; i++)
        {
            if (songViews[i].IsActive())
            {
                return songViews[i];
            }
        }

        return null;
    }


    /// <summary>
    /// Fills the first song view and, when the detail window is closed, also the detail window from
    /// one song, then refreshes the unlock counters.
    /// </summary>
    public virtual void SetSongView(int currentSongID, SongInfo currentSong)
    {
        // Whatever index the caller passes, the first view is always the one filled.
        currentSongID = 0;

        Sprite categorySprite = null;

        int categoryNumber = 0;
        // Only the first category picks the icon; names other than the four listed fall back to
        // index 0 like "original", and the song must have at least one category.
        string categoryName = currentSong.categories[0];
        if (categoryName == "original")
        {
            categoryNumber = 0;
        }
        else if (categoryName == "pump")
        {
            categoryNumber = 1;
        }
        else if (categoryName == "kpop")
        {
            categoryNumber = 2;
        }
        else if (categoryName == "jpop")
        {
            categoryNumber = 3;
        }

        categorySprite = Assets.instance.categoryImage[categoryNumber];

        // The unlocked flag is passed as true only for unlockable songs that are unlocked at the
        // player's level; every other song passes false.
        songViews[currentSongID].SetView(
            currentSong.title.ToString(),
            currentSong.supertitle.ToString(),
            currentSong.subtitle.ToString(),
            currentSong.genre.ToString(),
            currentSong.artist.ToString(),
            Lang.Str("select_maxdifficulty", currentSong.GetMaxDifficulty()),
            currentSong.bio.ToString(),
            currentSong.credit.ToString(),
            currentSong.extraCredit.ToString(),
            currentSong.copyright.ToString(),
            currentSong.lyrics.ToString(),
            currentSong.composers.ToString(),
            categorySprite,
            textColor[3],
            textColor[4],
            currentSong.IsFree(),
            currentSong.IsAnUnlockable() ? currentSong.IsUnlocked(GlobalVars.playerLevel) : false
        );

        // Localize first before populating
        songInfoWindow.Localize(
            Lang.Str("mob_unlock_unlocked"),
            Lang.Str("mob_unlock_songnext"),
            Lang.Str("mob_unlock_songrequirement"),
            Lang.Str("mob_buytrack_pack")
        );

        // Purchase popup
        UIConfirmPopupController.LocalizeAll(
            Lang.Str("mob_confirmdialog_item"),
            Lang.Str("mob_confirmdialog_itemprice"),
            Lang.Str("mob_morecoinsneeded")
        );

        // An open window is left alone so the content the player is reading is not replaced.
        if (!songInfoWindow.gameObject.activeSelf)
        {
            // No level lock is passed as -1 here.
            int levelLock = currentSong.levelLock == null ? -1 : currentSong.levelLock.level;
            string scoreLock = currentSong.unlockConditions.Count <= 0 ? string.Empty : GlobalVars.instance.scoreUnlockConditions[currentSong.unlockConditions[0]].conditionTitle;
            string scoreDifficulty = currentSong.unlockConditions.Count > 0 && Notefield.instance != null ? Notefield.instance.GetNameForDiff(GlobalVars.instance.scoreUnlockConditions[currentSong.unlockConditions[0]].difficulty) : string.Empty;
            float scorePercentage = currentSong.unlockConditions.Count <= 0 ? 0 : GlobalVars.instance.scoreUnlockConditions[currentSong.unlockConditions[0]].percent;

            songInfoWindow.PopulateDisplay(
                currentSong.GetUniqueName(),
                currentSong.GetLongTitle(),
                currentSong.artist.ToString(),
                currentSong.genre.ToString(),
                currentSong.bio.ToString(),
                currentSong.IsAnUnlockable(),
                currentSong.IsUnlocked(GlobalVars.playerLevel),
                currentSong.banner,
                levelLock,
                scoreLock,
                scoreDifficulty,
                scorePercentage,
                currentSong.itunes.ToString(),
                currentSong.applemusic.ToString(),
                currentSong.amazon.ToString(),
                currentSong.spotify.ToString(),
                currentSong.beatport.ToString(),
                currentSong.bandcamp.ToString(),
                currentSong.googleplaymusic.ToString(),
                currentSong.GetSongPacks()
           );
        }

        SetUnlockWindow();
    }


    /// <summary>
    /// Fills each high-score row from the cached song field; both parameters are ignored.
    /// </summary>
    public virtual void SetSongViewScore(int currentSongID, SongInfo currentSong)
    {
        highScoreCommon.gameObject.SetActive(true);
        highScoreLoading.gameObject.SetActive(false);
        string[] ranks = null;
        string[] names = null;
        string[] values = null;
        string[] percentages = null;

        // The four helpers get the same scores, player data and last-played song, so their arrays
        // line up row by row.
        ranks = HelperMethods.GetHighScoreRanks(song.highScoreName, song.highScore, GlobalVars.highScoreRank, textColor[0], textColor[2], textColor[1], GlobalVars.playerName, HelperMethods.Decrypt(GlobalVars.playerLogin), song.shortTitle.ToString(), SongOptions.instance.lastSong, SongOptions.instance.lastScore);
        names = HelperMethods.GetHighScoreNames(song.highScoreName, song.highScore, GlobalVars.highScoreRank, textColor[0], textColor[2], textColor[1], GlobalVars.playerName, HelperMethods.Decrypt(GlobalVars.playerLogin), song.shortTitle.ToString(), SongOptions.instance.lastSong, SongOptions.instance.lastScore);
        values = HelperMethods.GetHighScoreValues(song.highScoreName, song.highScore, song.highScorePercent, song.highProScore, GlobalVars.highScoreRank, textColor[0], textColor[2], textColor[1], Color.cyan, GlobalVars.playerName, HelperMethods.Decrypt(GlobalVars.playerLogin), song.shortTitle.ToString(), SongOptions.instance.lastSong, SongOptions.instance.lastScore);
        percentages = HelperMethods.GetHighScorePercentages(song.highScoreName, song.highScore, song.highScorePercent, song.highProScore, GlobalVars.highScoreRank, textColor[0], textColor[2], textColor[1], Color.cyan, GlobalVars.playerName, HelperMethods.Decrypt(GlobalVars.playerLogin), song.shortTitle.ToString(), SongOptions.instance.lastSong, SongOptions.instance.lastScore);

        // The row count comes from highScoreNames, so each text array and each returned array must
        // have at least that many entries.
        for (int i = 0; i < highScoreNames.Length; i++)
        {
            highScoreRanks[i].text = ranks[i];
            highScoreNames[i].text = names[i];
            highScoreValues[i].text = values[i];
            highScorePercentages[i].text = percentages[i];
        }
    }



    /// <summary>
    /// Shows the first song view for the song at newSongID in SongSelect's list, or hides it when
    /// given -1.
    /// </summary>
    public virtual void ShowSongInfo(int newSongID)
    {
        if (newSongID != -1)
        {
            SetSongView(0, SongSelect.instance.songTransforms[newSongID].GetComponent<SongInfo>());
            songViews[0].SetActive(true);
            // Remembers the shown index.
            lastSelectedViewID = newSongID;
        }
        else
        {
            songViews[0].SetActive(false);
        }
    }

    /// <summary>
    /// Forces the first view, then checks the list, the bounds and the entry before use, so a
    /// missing or empty list does nothing.
    /// </summary>
    public virtual void SetSongViewSongInfoActive(int songID, bool songInfoActive)
    {
        songID = 0;
        if (songViews != null && songID >= 0 && songID <= songViews.Count - 1 && songViews[songID] != null)
        {
            songViews[songID].SetSongInfoActive(songInfoActive);
        }
    }


    /// <summary>
    /// Returns the countdown Y placed under the first song view: base position plus the view's
    /// offset, plus extra room when it has a supertitle. For example, a base of 100, offsetSize 40
    /// and avoidSubSuper 15 give 155 with a supertitle and 140 without one.
    /// </summary>
    public virtual float GetCountdownOffset(int songID)
    {
        songID = 0;
        float posY = countdownPosition;
        if (songViews != null && songID >= 0 && songID <= songViews.Count - 1 && songViews[songID] != null)
        {
            posY += songViews[songID].offsetSize;
            if (songViews[songID].hasSuperTitle)
            {
                posY += songViews[songID].avoidSubSuper;
            }
        }

        return posY;
    }


    /// <summary>
    /// Same forced-first-view and bounds checks as SetSongViewSongInfoActive.
    /// </summary>
    public virtual void SetSongViewGenreActive(int songID, bool genreActive)
    {
        songID = 0;
        if (songViews != null && songID >= 0 && songID <= songViews.Count - 1 && songViews[songID] != null)
        {
            songViews[songID].SetGenreActive(genreActive);
        }
    }


    /// <summary>
    /// Same forced-first-view and bounds checks as SetSongViewSongInfoActive.
    /// </summary>
    public virtual void SetSongViewBioActive(int songID, bool bioActive)
    {
        songID = 0;
        if (songViews != null && songID >= 0 && songID <= songViews.Count - 1 && songViews[songID] != null)
        {
            songViews[songID].SetBioActive(bioActive);
        }
    }


    /// <summary>
    /// Must run before anything that reads song or countdownPosition; Start and SpinReady call it
    /// first.
    /// </summary>
    public virtual void LoadScripts()
    {
        GameSettings = GameObject.Find("Game Settings");
        // Both fields take the same component from the settings object, so they refer to one
        // SongInfo.
        song = GameSettings.GetComponent(typeof(SongInfo)) as SongInfo;
        globalSong = GameSettings.GetComponent(typeof(SongInfo)) as SongInfo;
        countdownPosition = textMultiCountdown.transform.localPosition.y;
    }

    /// <summary>
    /// Updates the unlock banner, counters and login prompt, and refreshes each existing unlock
    /// row; nothing is shown when every song is already unlocked for the player.
    /// </summary>
    public virtual void SetUnlockWindow()
    {
        // hotfix for when arcade window is active
        if (unlockDisplayArcade != null)
        {
            unlockDisplayArcade.SetActive(false);
        }

        if (HelperMethods.Decrypt(GlobalVars.playerUnlockAll))
        {
            if (unlockDisplay != null)
            {
                unlockDisplay.SetActive(false);
            }
        }
        else
        {
            if (unlockDisplay != null)
            {
                unlockDisplay.SetActive(true);
            }

            if (unlockSongsAvailable != null && SongSelect.instance != null && SongSelect.instance.songTransforms != null)
            {
                unlockSongsAvailable.text = Lang.Str("mob_unlock_available", SongSelect.instance.songTransforms.Count);
            }
            // Counts are refreshed before the two "remaining" texts read them. With 12 unlocked
            // and 8 locked, both show 12 of 20.
            SongSelect.instance.RefreshUnlockCounts();
            if (unlockSongsCount != null)
            {
                unlockSongsCount.text = Lang.Str("mob_unlock_remaining", GlobalVars.songsUnlocked, (GlobalVars.songsUnlocked + GlobalVars.songsLocked));
            }

            if (unlockWindowSongsCount != null)
            {
                unlockWindowSongsCount.text = Lang.Str("mob_unlock_remaining", GlobalVars.songsUnlocked, (GlobalVars.songsUnlocked + GlobalVars.songsLocked));
            }

            // Only show that displays the player is currently not logged in
            if (HelperMethods.Decrypt(GlobalVars.playerLogin))
            {
                if (unlockLoginPrompt != null)
                {
                    unlockLoginPrompt.SetActive(false);
                }
            }
            else
            {
                if (unlockLoginPrompt != null)
                {
                    unlockLoginPrompt.SetActive(true);
                }
            }

            // Set individual unlock items
            if (unlockItems != null)
            {
                for (int i = 0; i < unlockItems.Length; i++)
                {
                    if (unlockItems[i] != null)
                    {
                        unlockItems[i].SetDisplay();
                    }
                }
            }
        }
    }


    /// <summary>
    /// Prepares the unlock list for a fresh fill: it collapses the content area, restarts slot
    /// numbering and, once song counts are known, allocates one slot per song.
    /// </summary>
    public virtual System.Collections.IEnumerator ClearUnlockItems()
    {
        unlockContentRect = unlockWindowContent.GetComponent(typeof(RectTransform)) as RectTransform;

        unlockContentRect.offsetMin = new Vector2(unlockContentRect.offsetMin.x, 0);

        nextUnlockID = 0;

        // Waits while both counts are zero, because allocating before they are known would give an
        // empty array.
        while (GlobalVars.songsUnlocked + GlobalVars.songsLocked <= 0)
        {
            yield return null;
        }

        unlockItems = new UnlockItem[(GlobalVars.songsUnlocked + GlobalVars.songsLocked)];

        clearUnlockItemsComplete = true;
    }


    /// <summary>
    /// Adds one row at the next free slot after ClearUnlockItems finishes, and lets GlobalVars fill
    /// it. Calls must not exceed the number of slots allocated.
    /// </summary>
    public virtual System.Collections.IEnumerator AddUnlockItem(SongInfo songInfo)
    {
        while (unlockItems == null || !clearUnlockItemsComplete)
        {
            yield return null;
        }

        unlockItems[nextUnlockID] = (UnlockItem)Instantiate(unlockItemPrefab, unlockWindowContent.position, unlockWindowContent.rotation);

        Transform unlockTrans = unlockItems[nextUnlockID].transform;
        unlockTrans.SetParent(unlockWindowContent);
        // Reparenting can change the scale, so it is set back to 1.
        unlockTrans.localScale = Vector3.one;

        RectTransform unlockRect = unlockItems[nextUnlockID].GetComponent(typeof(RectTransform)) as RectTransform;
        unlockRect.offsetMin = Vector2.zero;
        unlockRect.offsetMax = Vector2.zero;
        unlockRect.sizeDelta = new Vector2(unlockRect.sizeDelta.x, unlockSpacing.x);

        // Each row moves down by its index times row plus gap; with the default spacing, slot 3
        // sits 3 × 130 = 390 units below the first.
        unlockTrans.localPosition = new Vector3(unlockTrans.localPosition.x, unlockTrans.localPosition.y - (nextUnlockID * (unlockSpacing.x + unlockSpacing.y)), unlockTrans.localPosition.z);

        // The content grows down by one row and gap per item, so the scroll area always covers
        // every row.
        unlockContentRect.offsetMin = new Vector2(unlockContentRect.offsetMin.x, unlockContentRect.offsetMin.y - (unlockSpacing.x + unlockSpacing.y));

        GlobalVars.instance.PopulateUnlockItem(nextUnlockID, unlockItems[nextUnlockID]);

        nextUnlockID++;
    }

    /// <summary>
    /// Unlike SetUnlockWindow there is no null check, so every slot must already hold a row.
    /// </summary>
    public virtual void RefreshUnlockItems()
    {
        for (int i = 0; i < unlockItems.Length; i++)
        {
            unlockItems[i].SetDisplay();
        }
    }


    /// <summary>
    /// Sets up the screen once: caches references, picks the mobile widget variants, hides
    /// overlays, saves animation start positions, then shows a pending redemption prize or queued
    /// song info.
    /// </summary>
    public virtual IEnumerator Start()
    {
        LoadScripts();
        SetUnlockWindow();
        // Saved after SetUnlockWindow and before hiding, so later slides return here.
        unlockWindowInitialPos = unlockWindow.transform.localPosition;
        unlockWindow.SetActive(false);
        freeSongButton.gameObject.SetActive(true);
        freeSongButtonDisplay.gameObject.SetActive(true);

        arcadeSortInstructions.SetActive(false);
        // Fixed top offset for the header block.
        int tempHeight = 210;
        topUIElements.offsetMax = new Vector2(topUIElements.offsetMax.x, tempHeight);
        arcadeCoinsRequired.SetActive(false);
        mobileCoinsRequired.SetActive(true);
        // Picks the mobile variants for the shared hold-to-join and skip references, which
        // ChangeInfo and other code use.
        textMultiHoldJoin = textMultiHoldJoinMobile;
        textMultiSkip = textMultiSkipPlatforms[1];
        textMultiHoldJoinArcade.SetActive(false);
        textMultiHoldJoinMobile.SetActive(false);

        foreach (GameObject go in textMultiSkipPlatforms) { go.SetActive(false); }
        textMultiSkip.SetActive(true);
        smallSort.SetActive(true);
        // One small sort icon per SongSortOrder value is switched off, so smallSortObjects needs
        // at least that many entries; then only the player's current sort is shown.
        for (int i = 0; i < System.Enum.GetValues(typeof(SongSortOrder)).Length; i++)
        {
            instance.smallSortObjects[i].SetActive(false);
        }
        smallSortObjects[(int)GlobalVars.instance.playerSortType].SetActive(true);

        versionInfo.gameObject.SetActive(false);
        versionInfo.text = GetVersionInfo();

        SetMultiplayerSummary();

        neonMascot.gameObject.SetActive(false);

        largeSort.SetActive(false);
        sortTransInitialPos = largeSort.transform.localPosition.x;

        // The sort type is checked here against the range of large sort graphics, falling back to
        // category order.
        SongSortOrder sortType = GlobalVars.instance.playerSortType;
        if (sortType < 0)
        {
            sortType = SongSortOrder.CategoryOrder;
        }
        if ((int)sortType >= largeSortObjects.Length)
        {
            Debug.Log("SongSelectGUI | Start(): sortType from SongSelect is out of range of the graphics available.");
            sortType = SongSortOrder.CategoryOrder;
        }

        // Both bubble and mascot slots start from the current editor positions, which
        // ShowEnterCoinsBubble and HideMascot animate from.
        textBubbleOriginalPosition[0] = textBubble.localPosition;
        textBubbleOriginalPosition[1] = textBubble.localPosition;
        mascotOriginalPosition[0] = neonMascot.localPosition;
        mascotOriginalPosition[1] = neonMascot.localPosition;
        StartCoroutine(GlobalVars.instance.HideCompanyLogo());

        // A prize owed outside the roulette needs the redemption view, which
        // InitializeRedemptionView creates, so this waits for it.
        if (!GlobalVars.instance.redemptionRoulette && GlobalVars.instance.redemptionPrizeDue > 0)
        {
            while (redemptionView == null) { yield return null; }
            redemptionView.SetViewForTickets(GlobalVars.instance.redemptionPrizeDue, textColor[3], textColor[4]);
            redemptionView.SetActive(true);
            ShowGUI();
        }

        // Any non-empty song name left by the evaluation screen triggers the delayed detail
        // window.
        if (GlobalVars.mobileEvalShowSongInfo != null && GlobalVars.mobileEvalShowSongInfo != string.Empty)
        {
            StartCoroutine(MobileEvalShowSongInfo());
        }
    }


    /// <summary>
    /// Waits until controls unlock and enough songs are loaded, then opens the queued song's window
    /// and clears the name so it runs only once.
    /// </summary>
    public virtual IEnumerator MobileEvalShowSongInfo()
    {
        while (SongSelect.instance.controlLock || !SongSelect.instance.EnoughSongsLoaded())
        {
            yield return null;
        }

        StartCoroutine(ShowSongInfoWindow(GlobalVars.mobileEvalShowSongInfo));
        GlobalVars.mobileEvalShowSongInfo = null;//only do this once
    }


    /// <summary>
    /// The summary is shown only when the client is online, on the server, and both multiplayer
    /// switches are on.
    /// </summary>
    public virtual void SetMultiplayerSummary()
    {
        multiplayerSummary.SetActive(
            GlobalVars.online &&
            GlobalVars.onServer &&
            GlobalVars.instance.multiEnabled &&
            GlobalVars.instance.multiOnlineEnabled
        );
    }


    /// <summary>
    /// Rebuilds the lobby list text from the client's lobbies sorted by player count, up to
    /// multiGameCount of them, and shows the searching message when none are active.
    /// </summary>
    public virtual void UpdateLobbyDisplay()
    {
        string[] separator = new string[1] { "***" };

        if (textMultiRoom == null)
        {
            return;
        }

        textMultiRoom.text = string.Empty;
        textMultiRoom.color = textColor[0];

        for (int gameLobby = 0; gameLobby < GlobalVars.instance.multiGameCount; gameLobby++)
        {
            if (UNETClient.instance.gameLobbyNamesSortedByNumPlayers.Count > gameLobby)
            {
                // Lobby names pack fields separated by "***"; the first field is the song key.
                string[] lobbyNames = UNETClient.instance.gameLobbyNamesSortedByNumPlayers[gameLobby].Split(separator, System.StringSplitOptions.None);
                if (lobbyNames == null || lobbyNames.Length <= 0)
                {
                    break;
                }

                // Lobbies for songs not in availableSongs are skipped.
                if (!GlobalVars.availableSongs.ContainsKey(lobbyNames[0]))
                {
                    continue;
                }

                string songTitleCutoff = GlobalVars.availableSongs[lobbyNames[0]];
                int maxLength = 25;
                maxLength = 25;
                // Titles longer than 25 characters are cut to 22 and get "...", so a 30-character
                // title becomes exactly 25.
                if (songTitleCutoff.Length > maxLength)
                {
                    songTitleCutoff = songTitleCutoff.Substring(0, maxLength - 3);
                    songTitleCutoff += "...";
                }

                Color stringColor = textColor[0];
                // Entries are appended with no separator between them.
                textMultiRoom.text += HelperMethods.TextColor(songTitleCutoff, stringColor);

                multiQuickJoinText.Length = 0;
                int currentNumPlayers = UNETClient.instance.gameLobbyNamesAndNumPlayers[UNETClient.instance.gameLobbyNamesSortedByNumPlayers[gameLobby]];
                // Only the remainder after dividing by 10000 is shown.
                currentNumPlayers %= 10000;
                multiplayerSummaryPlayers = multiplayerSummaryPlayersMobile;
                multiQuickJoinText.Append(string.Format(Lang.Str("select_holdtojoin_mob"), currentNumPlayers.ToString("F0")));
                // Written on every pass, so the player count of the last listed lobby is the one
                // left showing.
                multiplayerSummaryPlayers.text = multiQuickJoinText.ToString();
            }
        }

        // Replaces everything written above when no lobby is active.
        if (!UNETClient.instance.HasActiveGameLobbies())
        {
            textMultiRoom.text = Lang.Str("select_searchinggames");
            holdToJoinGameAvailable = false;
        }
        else
        {
            holdToJoinGameAvailable = true;
        }
    }

    /// <summary>
    /// Runs once per frame: input is read, then the coin bubble, the header and, in multiplayer
    /// states, the countdown are updated.
    /// </summary>
    public virtual void Update()
    {
        // Only check gui input on menu depending on whether controls
        // are enabled or not.
        if (!SongSelect.instance.controlLock && !GlobalVars.loadingScreenShowing)
        {
            // While controls are locked or a loading screen shows, buttonType keeps its last
            // value, so the bubble logic keeps seeing the previous press.
            buttonType = InputOptions.instance.buttonType;
        }

        ShowEnterCoinsBubble();
        ChangeInfo();

        // The countdown runs in the net lobby and in difficulty select during a network game; it
        // runs after ChangeInfo, so the danger colour it sets overrides the white reset from the
        // same frame.
        if (GlobalVars.playerstate == state.netlobby || (GlobalVars.playerstate == state.difficultyselect && GlobalVars.netGameCom != null))
        {
            ChangeMultiTimeRemaining();
        }
    }


    /// <summary>
    /// Slides the large banner for the chosen sort in from the right, flashes it for one second,
    /// then slides it out. A newer call stops this one during the flash.
    /// </summary>
    public virtual IEnumerator ShowSortImage(SongSortOrder sortType)
    {
        float sortTimeRemaining = 1f;
        UnityEngine.UI.Image sortImage = largeSortObjects[(int)sortType].GetComponent(typeof(UnityEngine.UI.Image)) as UnityEngine.UI.Image;
        newSortAnimation = true;
        // The flag is held for one frame so an older run sees it, then cleared so this run can
        // continue.
        yield return null;
        newSortAnimation = false;
        for (int i = 0; i < System.Enum.GetValues(typeof(SongSortOrder)).Length; i++)
        {
            smallSortObjects[i].SetActive(false);
            largeSortObjects[i].SetActive(false);
        }
        smallSortObjects[(int)sortType].SetActive(true);
        largeSortObjects[(int)sortType].SetActive(true);
        largeSort.SetActive(true);
        // Starts 1000 units right of its rest position and tweens back over 0.2 seconds.
        float x = sortTransInitialPos + 1000f;
        Vector3 v3 = largeSort.transform.localPosition;
        v3.x = x;
        largeSort.transform.localPosition = v3;
        yield return StartCoroutine(Helpers.TweenObjectX(largeSort.transform, -1000f, 0.2f, this));
        while (sortTimeRemaining > 0)
        {
            // The lerp factor stays between 0 and 0.1, so the image only dims slightly; at time
            // 12.34 the remainder is 0.04, giving 4% toward black.
            double time = PreciseTime.time % 0.1f;
            sortImage.color = Color.Lerp(Color.white, Color.black, (float)time);
            sortTimeRemaining -= (float)PreciseTime.deltaTime;
            if (newSortAnimation)
            {
                yield break;
            }
            yield return null;
        }
        if (newSortAnimation)
        {
            yield break;
        }
        // Snaps back to rest before sliding out, in case the flash left it elsewhere.
        float z = sortTransInitialPos;
        Vector3 vect = largeSort.transform.localPosition;
        vect.x = z;
        largeSort.transform.localPosition = vect;
        yield return StartCoroutine(Helpers.TweenObjectX(largeSort.transform, -1000f, 0.2f, this));
        largeSort.SetActive(false);
    }

    /// <summary>
    /// Places the mascot at its rest height, tweens it down by mascotTravelDistance over 0.2
    /// seconds, then hides it.
    /// </summary>
    public virtual IEnumerator HideMascot()
    {
        bubbleDirection = 0;
        float y = mascotOriginalPosition[bubbleDirection].y;
        Vector3 position = neonMascot.transform.localPosition;
        position.y = y;
        neonMascot.transform.localPosition = position;
        yield return StartCoroutine(Helpers.TweenObjectY(neonMascot, -mascotTravelDistance, 0.2f, this));
        neonMascot.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the coin cost icons for the current song, and shows or hides the prompt bubble and
    /// mascot while the player hasn't met the credit requirement, sliding both in over
    /// textBubbleAnimateFor seconds.
    /// </summary>
    public virtual void ShowEnterCoinsBubble()
    {
        int creditsRequired = song.GetCreditsRequiredCached();
        bool requiresGold = HelperMethods.Decrypt(song.requiresGold);

        // Cost icons are rebuilt only when the cost or the gold requirement changes.
        if (prevCreditsRequired != creditsRequired || prevRequiresGold != requiresGold)
        {
            // Zero credits shows the free icon alone; otherwise the standard or the premium icon
            // is shown, depending on the gold requirement.
            if (creditsRequired == 0)
            {
                mobileStandardCoins.SetActive(false);
                mobilePremiumCoins.SetActive(false);
                mobileFreeCoins.SetActive(true);
            }
            else
            {
                if (!requiresGold)
                {
                    mobileStandardECoins.text = mobileStandardNCoins.text = song.GetCreditsRequired().ToString("F0");
                    mobileStandardCoins.SetActive(true);
                    mobilePremiumCoins.SetActive(false);
                    mobileFreeCoins.SetActive(false);
                }
                else
                {
                    mobilePremiumECoins.text = song.GetCreditsRequired().ToString("F0");
                    mobileStandardCoins.SetActive(false);
                    mobilePremiumCoins.SetActive(true);
                    mobileFreeCoins.SetActive(false);
                }
            }

            prevCreditsRequired = song.GetCreditsRequired();
            prevRequiresGold = requiresGold;
        }

        bool playerCreditsMet = GlobalVars.instance.QueryCreditsMetCached();
        if (showTextBubbleRem > 0)
            showTextBubbleRem -= (float)PreciseTime.deltaTime;
        // A tap on neon button 10 starts the timer just past the slide-in, so the bubble appears
        // already in place.
        if (InputOptions.instance.neonButtonsTap[10] != 0 && !playerCreditsMet)
        {
            showTextBubbleRem = showTextBubbleFor - textBubbleAnimateFor;
        }
        // Enter starts the full timer, so the bubble slides in from above.
        if (buttonType == button.enter && !playerCreditsMet)
        {
            showTextBubbleRem = showTextBubbleFor;
        }
        // Any press while controls are disabled until payment keeps the bubble up. Otherwise up,
        // down or back, or having enough credits, closes it at once.
        if (buttonType > 0 && GlobalVars.instance.disableControlsUntilPaid && !playerCreditsMet)
        {
            showTextBubbleRem = showTextBubbleFor;
        }
        else if (buttonType == button.up || buttonType == button.down || buttonType == button.back || playerCreditsMet)
        {
            showTextBubbleRem = 0;
        }
        if (showTextBubbleRem > 0)
            textBubbleWasShown = true;

        // Timer at or below zero hides the bubble, and the mascot leaves once on the frame it
        // disappears.
        if (showTextBubbleRem <= 0) // See if bubble should disappear
        {
            textBubble.gameObject.SetActive(false);
            if (textBubbleWasShown && GlobalVars.instance.showMascots)
            {
                StartCoroutine(HideMascot());
            }
            textBubbleWasShown = false;
        }
        else
        {
            textBubble.gameObject.SetActive(true);
            if (GlobalVars.instance.showMascots)
            {
                neonMascot.gameObject.SetActive(true);
            }

            // Color
            textBubbleGraphic.color = Color.cyan;

            // Needed totals are recalculated before being read back into the previous-value
            // fields.
            GlobalVars.instance.CalcCreditsCoinsNeeded();
            prevCreditsNeeded = GlobalVars.creditsNeeded;
            // A logged-out player gets the login text; otherwise the text depends on whether the
            // song needs gold only or gold or silver.
            if (!HelperMethods.Decrypt(GlobalVars.playerLogin))
            {
                textBubbleTitleMesh.text = string.Format(Lang.Str("select_enterlogin"));
                textBubbleCoinsMesh.text = string.Format(Lang.Str("select_loginorfree"), "FREE");
            }
            else
            {
                if (HelperMethods.Decrypt(song.requiresGold))
                {
                    textBubbleTitleMesh.text = string.Format(Lang.Str("select_entergold"), "<sprite=18>");
                    textBubbleCoinsMesh.text = string.Format(Lang.Str("select_goldorfree"), "FREE", "<sprite=20>");
                }
                else
                {
                    textBubbleTitleMesh.text = string.Format(Lang.Str("select_entergoldsilver"), "<sprite=18>", "<sprite=19>");
                    textBubbleCoinsMesh.text = string.Format(Lang.Str("select_goldsilverorfree"), "FREE", "<sprite=20>", "<sprite=21>");
                }
            }

            prevCoinsNeeded = GlobalVars.coinsNeeded;

            // Move

            bubbleDirection = 1;
            // The slide factor is (remaining - startHideAt) / textBubbleAnimateFor, clamped by
            // SmoothStep. With the defaults, 10 s left gives 1 (bubble 1800 above rest), 9.75
            // gives 0.5 (900 above) and 9.5 or less gives 0 (at rest).
            float startHideAt = showTextBubbleFor - textBubbleAnimateFor;
            float y = Mathf.SmoothStep(textBubbleOriginalPosition[bubbleDirection].y, textBubbleOriginalPosition[bubbleDirection].y + textBubbleTravelDistance, (showTextBubbleRem - startHideAt) / textBubbleAnimateFor);
            Vector3 position = textBubble.localPosition;
            position.y = y;
            textBubble.localPosition = position;
            // The mascot moves the opposite way, from mascotTravelDistance below rest up to rest,
            // in step with the bubble.
            float mascotY = Mathf.SmoothStep(mascotOriginalPosition[bubbleDirection].y, mascotOriginalPosition[bubbleDirection].y - mascotTravelDistance, (showTextBubbleRem - startHideAt) / textBubbleAnimateFor);
            Vector3 mascotPosition = neonMascot.localPosition;
            mascotPosition.y = mascotY;
            neonMascot.localPosition = mascotPosition;
        }
    }

    /// <summary>
    /// Shows the score rows, then fetches online scores after the delay if the same song is still
    /// selected.
    /// </summary>
    public virtual void ShowHighScores(float delay)
    {
        highScoreCommon.gameObject.SetActive(true);
        highScoreLoading.gameObject.SetActive(false);
        StartCoroutine(PollOnlineScoresAfterDelay(song.title.ToString(), delay));
    }

    /// <summary>
    /// Restarts the score fetch with an online check.
    /// </summary>
    public virtual void PollOnlineScores()
    {
        StopCoroutine("GetHighScores");
        StartCoroutine(GetHighScores(true));
    }

    public virtual void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    /// <summary>
    /// Waits delay seconds and gives up as soon as the song's title changes, so scrolling past
    /// songs does not start a fetch for each one.
    /// </summary>
    public virtual System.Collections.IEnumerator PollOnlineScoresAfterDelay(string songTitle, float delay)
    {
        double l_startTime = PreciseTime.time;
        while (PreciseTime.time - l_startTime < delay)
        {
            if (song == null || song.title.ToString() != songTitle)
            {
                // Abort scan
                yield break;
            }
            yield return null;
        }

        if (song != null && song.title.ToString() == songTitle)
        {
            StopCoroutine("GetHighScores");
            StartCoroutine(GetHighScores(true));
        }
    }

    /// <summary>
    /// Loads scores for the settings SongInfo, optionally from the server, fills empty name slots
    /// with the default name, copies confirmed ranks into the selected song's SongInfo, and draws
    /// the rows.
    /// </summary>
    public virtual IEnumerator GetHighScores(bool checkOnline)
    {
        // The settings SongInfo is fetched again, because a wait may have passed since the last
        // LoadScripts.
        song = GameSettings.GetComponent(typeof(SongInfo)) as SongInfo;
        GlobalVars.instance.ResetHighScoreRanks();
        if (checkOnline)
        {
            // online scores
            if (GlobalVars.online)
            {
                yield return StartCoroutine(Communications.instance.GetScore());
            }
            else
            {
                // Offline, the last title is set to the current song so the stale check below
                // passes.
                GlobalVars.lastHighScoreTitle = song.shortTitle.ToString();
            }
            // Abort if stale data
            if (song.shortTitle.ToString() != GlobalVars.lastHighScoreTitle)
            {
                yield break;
            }
        }

        if (song.highScore == null)
        {
            yield break;
        }

        bool showScore = false;
        if (SongSelect.instance.selectedSong != null)
        {
            SongInfo songInfo = SongSelect.instance.selectedSong.GetComponent(typeof(SongInfo)) as SongInfo;
            // setup scores, create new player name entries if they don't exist
            for (int i = 0; i < song.highScoreName.Length; i++)
            {
                // Empty entries get the default name and zero scores, so rows always have
                // something to show.
                if (string.IsNullOrEmpty(song.highScoreName[i]))
                {
                    song.highScoreName[i] = GlobalVars.defaultHighScoreName;
                    song.highScore[i] = 0;
                    song.highScorePercent[i] = 0;
                }
                // Local scores only
                if (!GlobalVars.online || !checkOnline)
                {
                    // Local lists rank rows 1, 2, 3 in order.
                    GlobalVars.highScoreRank[i] = i + 1;
                }
                // stop setting scores if the rank is not set
                if (GlobalVars.highScoreRank.Length >= i + 1)
                {
                    // A rank of 0 ends the list: rows loaded so far are drawn (online only) and
                    // the coroutine stops.
                    if (GlobalVars.highScoreRank[i] == 0)
                    {
                        if (checkOnline)
                        {
                            SetSongViewScore(HelperMethods.Decrypt(SongSelect.instance.selectedID), song);
                        }
                        yield break;
                    }
                    else if (GlobalVars.highScoreRank[i] == i + 1)
                    {
                        showScore = true;
                    }
                }
                if (song.highScoreName.Length >= i + 1)
                {
                    if (checkOnline && showScore)
                    {
                        // Copies are made only for online results confirmed by rank, so the
                        // selected song keeps these values.
                        songInfo.highScoreName[i] = song.highScoreName[i];
                    }
                }
                if (song.highProScore.Length > i)
                {
                    if (checkOnline && showScore)
                    {
                        songInfo.highProScore[i] = song.highProScore[i];
                    }
                }
                if (song.highScore.Length >= i + 1)
                {
                    if (checkOnline && showScore)
                    {
                        songInfo.highScore[i] = song.highScore[i];
                    }
                }
                if (song.highScorePercent.Length >= i + 1)
                {
                    if (checkOnline && showScore)
                    {
                        songInfo.highScorePercent[i] = song.highScorePercent[i];
                    }
                }
            }
            if (checkOnline)
            {
                SetSongViewScore(HelperMethods.Decrypt(SongSelect.instance.selectedID), song);
            }
        }
    }


    /// <summary>
    /// Sets the header text for the current state, scales it to fit 540 units, and arranges the
    /// multiplayer panels and countdown position; it is called every frame from Update.
    /// </summary>
    public virtual void ChangeInfo()
    {
        // The danger colour is reset here each frame and re-applied by ChangeMultiTimeRemaining
        // when time is low.
        dangerColorSet = false;
        textMultiTimeRemaining.color = Color.white;

        if (GlobalVars.playerstate == state.netlobby)
        {
            modeText.text = Lang.Str("select_head_multiplayer");
        }
        else if (GlobalVars.playerstate == state.difficultyselect)
        {
            modeText.text = Lang.Str("select_head_selectskill");
        }
        else if (GlobalVars.playerstate == state.songselect)
        {
            modeText.text = Lang.Str("select_head_selectmusic");
        }
        else if (GlobalVars.playerstate == state.redemption)
        {
            modeText.text = Lang.Str("select_head_redemption");
        }
        else
        {
            modeText.text = string.Empty;
        }

        if (textMultiHoldJoin != null)
        {
            textMultiHoldJoin.SetActive(holdToJoinGameAvailable && GlobalVars.playerstate == state.songselect);
        }

        // The scale factor keeps long localized headers inside the 540-unit width; only the X
        // scale changes.
        float scaleX = Helpers.ScaleMultiple(modeText, 540, BoundsType.Constrain);
        Vector3 position = modeText.transform.localScale;
        position.x = scaleX;
        modeText.transform.localScale = position;
        // In the lobby the song info is hidden and the countdown stays at its base height; in
        // multiplayer difficulty select it moves under the song view.
        if (GlobalVars.playerstate == state.netlobby)
        {
            textMultiInfo.SetActive(true);
            textNetlobbyInfo.SetActive(true);
            SetSongViewSongInfoActive(HelperMethods.Decrypt(SongSelect.instance.selectedID), false);
            textMultiCountdown.SetActive(true);
            float posY = countdownPosition;
            Vector3 position3 = textMultiCountdown.transform.localPosition;
            position3.y = posY;
            textMultiCountdown.transform.localPosition = position3;
        }
        else if (GlobalVars.playerstate == state.difficultyselect && GlobalVars.netGameCom != null)
        {
            SetSongViewSongInfoActive(HelperMethods.Decrypt(SongSelect.instance.selectedID), true);
            textMultiInfo.SetActive(true);
            textNetlobbyInfo.SetActive(false);
            textMultiCountdown.SetActive(true);
            SetSongViewGenreActive(HelperMethods.Decrypt(SongSelect.instance.selectedID), false);
            float posY = GetCountdownOffset(HelperMethods.Decrypt(SongSelect.instance.selectedID));
            Vector3 position3 = textMultiCountdown.transform.localPosition;
            position3.y = posY;
            textMultiCountdown.transform.localPosition = position3;
        }
        else
        {
            SetSongViewGenreActive(HelperMethods.Decrypt(SongSelect.instance.selectedID), true);
            SetSongViewSongInfoActive(HelperMethods.Decrypt(SongSelect.instance.selectedID), true);
            textMultiInfo.SetActive(false);
            textNetlobbyInfo.SetActive(false);
            textMultiCountdown.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the time to the next multiplayer game as seconds and milliseconds, switches to the
    /// connecting message when the timer stays at zero, and colours the text once five seconds or
    /// less remain.
    /// </summary>
    public virtual void ChangeMultiTimeRemaining()
    {
        float timeRemaining = SongSelect.timeUntilMultiGame;
        if (timeRemaining < 0)
        {
            timeRemaining = 0;
        }

        // Text is rebuilt only when the value changes; 7.25 seconds shows "7" and "250".
        if (timeRemaining != lastTime)
        {
            float seconds = Mathf.Floor(timeRemaining);
            float ms = (timeRemaining % 1) * 1000;
            // Guards against float rounding giving 1000 milliseconds, which would print four
            // digits.
            if (ms >= 1000)
            {
                ms = 0;
            }

            textMultiTimeRemaining.text = string.Format("<mspace=26>{0}</mspace><size=-20>.<mspace=20>{1}</mspace></size>", seconds.ToString("F0"), ms.ToString("000"));
        }

        // The raw value must be zero and equal last frame's clamped value, so connecting shows
        // only when the timer stays at exactly zero for two frames in a row.
        if (timeRemaining <= 0 && lastTime == SongSelect.timeUntilMultiGame)
        {
            if (textMultiTimeRemaining.text != Lang.Str("serv_net_connecting"))
            {
                textMultiTimeRemaining.text = Lang.Str("serv_net_connecting");
            }

            textMultiConnecting.SetActive(true);
            textMultiCountdown.SetActive(false);
        }
        else
        {
            textMultiConnecting.SetActive(false);
            textMultiCountdown.SetActive(true);
            textMultiTimeRemainingLabel.gameObject.SetActive(true);
        }
        if (SongSelect.timeUntilMultiGame <= 5 && !dangerColorSet)
        {
            dangerColorSet = true;
            textMultiTimeRemaining.color = textColor[5];
        }
        lastTime = timeRemaining;
    }

    /// <summary>
    /// Refreshes the header and, outside redemption, caches the selected song and shows its view;
    /// it returns early when no song with a title is selected.
    /// </summary>
    public virtual void ShowGUI()
    {
        ChangeInfo();
        if (GlobalVars.playerstate != state.redemption)
        {
            if (SongSelect.instance == null || SongSelect.instance.selectedSong == null)
                return;

            song = SongSelect.instance.selectedSong.GetComponent(typeof(SongInfo)) as SongInfo;
        }

        if (song == null || song.title.IsEmpty())
            return;

        // The song view stays hidden while the redemption view or the attract billboard is on
        // screen.
        if (!redemptionView.IsActive() && !SongSelect.instance.attractBillboardShown)
        {
            ShowSongInfo(HelperMethods.Decrypt(SongSelect.instance.selectedID));
        }
    }


    /// <summary>
    /// Shows the redemption spin view once InitializeRedemptionView has created it; the spin button
    /// is shown only if the player hasn't spun yet.
    /// </summary>
    public virtual IEnumerator SpinReady()
    {
        LoadScripts();

        while (redemptionView == null)
        {
            yield return null;
        }
        if (redemptionView != null)
        {
            redemptionView.SetViewForSpins(GlobalVars.redemptionSpinsDue, SongSelect.instance.redemptionSpun, textColor[3], textColor[4]);
            redemptionView.SetActive(true);
            redemptionButton.SetActive(!SongSelect.instance.redemptionSpun);
        }

        ShowGUI();
    }

    public virtual void SelectOption(int option)
    {
    }

    /// <summary>
    /// Same as the two-argument form with a zero-size textbox, giving a rect with zero width and
    /// height.
    /// </summary>
    public virtual Rect RelativeRect(Rect oldRect)
    {
        return RelativeRect(oldRect, Vector2.zero);
    }

    /// <summary>
    /// Treats oldRect width and height as screen fractions plus pixel offsets: x = width × scaled
    /// screen width + x. If the scaled width were 1080, width 0.5 and x 10 would give 550. The
    /// textbox values scale the same way to give the size.
    /// </summary>
    public virtual Rect RelativeRect(Rect oldRect, Vector2 textbox)
    {
        Rect newRect;
        newRect = new Rect();
        //added textbox line so you can move pos by a multiplier rather than multiply height/width*pos
        newRect.x = oldRect.width * SetCameraToAspectRatio.GetScaledScreenWidth(9f, 16f); // oldrect.width = width multiplier
        newRect.x = newRect.x + oldRect.x; //finally add oldrect x
        newRect.y = oldRect.height * SetCameraToAspectRatio.GetScaledScreenHeight(9f, 16f); // oldrect height = height multiplier
        newRect.y = newRect.y + oldRect.y; //finally add oldrect y

        newRect.width = textbox.x * SetCameraToAspectRatio.GetScaledScreenWidth(9f, 16f);
        newRect.height = textbox.y * SetCameraToAspectRatio.GetScaledScreenHeight(9f, 16f);

        return newRect;
    }

    public virtual void Main()
    {
    }
}

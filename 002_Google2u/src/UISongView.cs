using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using StringBuilderExtensionMethods;

/// <summary>
/// One card that shows song details, or the tickets and spin-wheel screens, on its own Canvas;
/// title, genre and artist are scaled to a shared width.
/// </summary>
public class UISongView : MonoBehaviour
{
    const int BIO_TEXT_LINE_MAX = 80;
    const float OFFSCREEN_X_OFFSET = 1000f;

    public TextMeshProUGUI superTitleField;
    float originalSuperTitleY;

    public TextMeshProUGUI titleField;
    float originalTitleY;

    public TextMeshProUGUI subTitleField;
    float originalSubTitleY;

    public TextMeshProUGUI genreField;
    float originalGenreY;

    public TextMeshProUGUI artistField;
    float originalArtistY;

    public GameObject freeTag;
    public GameObject unlockedTag;
    public int popularity;

    public TextMeshProUGUI difficultyField;

    public TextMeshProUGUI bioField;

    public RectTransform creditsAndCopyright;
    public TextMeshProUGUI creditsAndCopyrightField;
    public RectTransform extraInfoRect;
    public TextMeshProUGUI extraInfoField;

    public Image categoryImage;

    public GameObject songInfoButton;

    public bool hasSuperTitle;
    public bool hasSubTitle;

    public float offsetSize;

    public float offsetSizeInput = 26f;
    public float avoidSubSuperInput = 56f;
    public float maxTextWidth = 600f;
    public float maxTextStretch = 2f;
    public float maxTextCrunch = 1f;
    public float avoidSubSuper;

    private float titleSize;

    /// <summary>
    /// Static builders are shared by every card, so the methods that fill them are only for the
    /// main thread and must not run at the same time.
    /// </summary>
    static StringBuilder creditAndCopyrightTextHelper = new StringBuilder(200);
    static StringBuilder extraInfoTextHelper = new StringBuilder(200);
    static StringBuilder redemptionHelper = new StringBuilder(20);

    GameObject songInfoParent;

    Vector3 uiElementsStartPosition = Vector3.zero;

    Canvas canvas;
    public Transform uiElements;

    void Awake()
    {
        canvas = GetComponent<Canvas>();

        freeTag.SetActive(false);
        unlockedTag.SetActive(false);
        songInfoButton.SetActive(true);
    }

    // This function resets UI position in preparation
    // for a new SongView to enter
    public void ResetPosition()
    {
        uiElements.localPosition = uiElementsStartPosition;
    }   
    

    /// <summary>
    /// Must run before any SetView. It records the original Y of each field, and every later
    /// placement is an offset from those values.
    /// </summary>
    public void Initialize(Camera canvasCam, Transform parentTransform)
    {
        transform.SetParent(parentTransform);
        // The first child is taken as the element group that ResetPosition moves back to the
        // start.
        uiElements = transform.GetChild(0);
        uiElementsStartPosition = uiElements.localPosition;
        canvas.worldCamera = canvasCam;

        SetActive(true);

        songInfoParent = titleField.transform.parent.gameObject;

        originalSuperTitleY = superTitleField.transform.localPosition.y;
        originalTitleY = titleField.transform.localPosition.y;
        originalSubTitleY = subTitleField.transform.localPosition.y;
        originalGenreY = genreField.transform.localPosition.y;
        originalArtistY = artistField.transform.localPosition.y;
    }

    void SetTitleFields(string title, string superTitle, string subTitle, Color titleColor)
    {
        offsetSize = 0;

        // A super or sub title of a single character counts as absent.
        hasSuperTitle = !string.IsNullOrEmpty(superTitle) && (superTitle.Length > 1);
        if(hasSuperTitle)
        {
            // A super title moves the group down 26 units by default and a sub title moves it up;
            // with both, the offsets cancel.
            offsetSize -= offsetSizeInput;
        }

        hasSubTitle = !string.IsNullOrEmpty(subTitle) && (subTitle.Length > 1);
        if(hasSubTitle)
        {
            offsetSize += offsetSizeInput;
        }

        avoidSubSuper = avoidSubSuperInput;

        if (!string.IsNullOrEmpty(title))
        {           
            titleField.text = title;
            // The main title is placed first because it sets titleSize, which the other fields are
            // scaled against.
            ScaleAndPlaceTitleField(titleField, originalTitleY, true);            
            SetFieldActive(titleField, true);
        }
        else
        {
            SetFieldActive(titleField, false);
        }

        if (hasSuperTitle)
        {
            superTitleField.text = superTitle;
            ScaleAndPlaceTitleField(superTitleField, originalSuperTitleY);

            SetFieldActive(superTitleField, true);
        }
        else
        {
            SetFieldActive(superTitleField, false);
        }

        if (hasSubTitle)
        {
            subTitleField.text = subTitle;
            ScaleAndPlaceTitleField(subTitleField, originalSubTitleY);

            SetFieldActive(subTitleField, true);
        }
        else
        {
            SetFieldActive(subTitleField, false);
        }
    }

    /// <summary>
    /// Sizes and positions title elements in order to center them and keep them within the maximum width of the card's interior.
    /// </summary>
    void ScaleAndPlaceTitleField(TextMeshProUGUI field, float originalY, bool isMainTitle = false)
    {
        Transform fieldTransform = field.transform;
        
        // Makes the text a little bigger.
        fieldTransform.localScale = new Vector3(2, fieldTransform.localScale.y, fieldTransform.localScale.z);
        
        // Moves the text up or down depending on if there's a super title or sub title.
        fieldTransform.localPosition = new Vector3(
            fieldTransform.localPosition.x,
            originalY + offsetSize,
            fieldTransform.localPosition.z);

        // Do a calculation and make a new width that's the overall
        // size of the field, only for the main title.
        float calcRatio = 0f;
        if (isMainTitle)
        {
            // Stretches the title to fill maxTextWidth, capped at maxTextStretch. A 400-unit title
            // gets min(600/400, 2) = 1.5, making it 600 wide.
            calcRatio = Mathf.Min(maxTextWidth / titleField.preferredWidth, maxTextStretch);
        }
        else
        {
            // Matches the side titles to the main title's width. With maxTextCrunch of 1, the
            // lower bound is 1, so they are never narrowed.
            calcRatio = Mathf.Clamp(titleSize / field.preferredWidth, 1f / maxTextCrunch, maxTextStretch);
        }
        float preferedWidth = field.preferredWidth * calcRatio;

        // Saving the main title size before it shrinks.
        if(isMainTitle)
        {
            // Kept for the other fields. When the title is empty, the value from the previous card
            // is used.
            titleSize = preferedWidth;
        }

        // Applying the ratio to the text and actually resizing the text to fit
        // the maximum width of the interior of the ui card.
        fieldTransform.localScale = new Vector3(
            preferedWidth / field.preferredWidth,
            fieldTransform.localScale.y,
            fieldTransform.localScale.z);
    }

    void ScaleAndPlaceOtherField(TextMeshProUGUI field, float originalY, bool affectedBySuperTitle, bool affectedBySubTitle = false)
    {
        Transform fieldTransform = field.transform;

        fieldTransform.localScale = new Vector3(1f, fieldTransform.localScale.y, fieldTransform.localScale.z);
        Vector3 pos = new Vector3(
            fieldTransform.localPosition.x,
            originalY + offsetSize);
        
        if(affectedBySuperTitle && hasSuperTitle)
        {
            // The genre moves up by avoidSubSuper when a super title is shown, and the artist
            // moves down when a sub title is shown, so they do not overlap.
            pos.y += avoidSubSuper;
        }
        if(affectedBySubTitle && hasSubTitle)
        {
            pos.y -= avoidSubSuper;
        }

        pos.z = fieldTransform.localPosition.z;
        fieldTransform.localPosition = pos;
        float calcRatio = Mathf.Clamp(titleSize / field.preferredWidth, 1f / maxTextCrunch, maxTextStretch);
        float preferedWidth = field.preferredWidth * calcRatio;

        fieldTransform.localScale = new Vector3(
            preferedWidth != 0 && field.preferredWidth != 0 ? (preferedWidth / field.preferredWidth) : 0,
            fieldTransform.localScale.y,
            fieldTransform.localScale.z);
    }

    void SetGenreField(string genre, Color color)
    {
        if (!string.IsNullOrEmpty(genre))
        {
            genreField.text = genre;
            ScaleAndPlaceOtherField(genreField, originalGenreY, true);

            SetFieldActive(genreField, true);
        }
        else
        {
            SetFieldActive(genreField, false);
        }
    }

    void SetArtistField(string artist, Color color)
    {
        if (!string.IsNullOrEmpty(artist))
        {
            artistField.text = artist;
            ScaleAndPlaceOtherField(artistField, originalArtistY, false, true);

            SetFieldActive(artistField, true);
        }
        else
        {
            SetFieldActive(artistField, false);
        }
    }

    void SetDifficultyField(string difficulty, Color color)
    {        
        // Only null hides the difficulty. An empty string keeps the field shown with no text.
        if (difficulty != null)
        {
            difficultyField.text = difficulty;

            SetFieldActive(difficultyField, true);
        }
        else
        {
            SetFieldActive(difficultyField, false);
        }
    }

    void SetBioField(string bioText)
    {        
        // The bio is always hidden; bioText is ignored.
        SetFieldActive(bioField, false);
    }

    void SetCategoryImage(Sprite category)
    {
        categoryImage.sprite = category;        
    }

    void SetCreditsAndCopyrightField(string songCredit, string extraCredit, string copyright, string lyrics, string composers)
    {
        // Resets the top offsets each call, because card views are reused.
        creditsAndCopyright.offsetMax = new Vector2(creditsAndCopyright.offsetMax.x, 0f);
        creditAndCopyrightTextHelper.Length = 0;
        extraInfoTextHelper.Length = 0;        

        if (!string.IsNullOrEmpty(songCredit))
        {
            creditAndCopyrightTextHelper.Append("Chart by ");
            creditAndCopyrightTextHelper.Append(songCredit);
        }

        if (!string.IsNullOrEmpty(extraCredit))
        {
            creditAndCopyrightTextHelper.Append(", ");
            creditAndCopyrightTextHelper.Append(extraCredit);
        }

        // The newline is always added, so the builder is never empty and the credits field is
        // shown even when every value is empty.
        creditAndCopyrightTextHelper.Append('\n');

        if (!string.IsNullOrEmpty(copyright))
        {
            creditAndCopyrightTextHelper.Append('©');
            creditAndCopyrightTextHelper.Append(copyright);
            creditAndCopyrightTextHelper.Append(", All Rights Reserved");
        }

        if (creditAndCopyrightTextHelper.Length > 0)
        {
            SetFieldActive(creditsAndCopyrightField, true);
            creditsAndCopyrightField.text = creditAndCopyrightTextHelper.ToString();
        }
        else
        {
            SetFieldActive(creditsAndCopyrightField, false);
        }

        // Places the extra info 65 units below the top of its rect, under the credits block.
        extraInfoRect.offsetMax = new Vector2(extraInfoRect.offsetMax.x, -65f);

        extraInfoTextHelper.Length = 0;

        if (!string.IsNullOrEmpty(lyrics))
        {
            if (extraInfoTextHelper.Length > 0)
            {
                extraInfoTextHelper.Append('\n');
            }

            extraInfoTextHelper.Append("Lyrics: ");
            extraInfoTextHelper.Append(lyrics);
        }

        if (!string.IsNullOrEmpty(composers))
        {
            if (extraInfoTextHelper.Length > 0)
            {
                extraInfoTextHelper.Append('\n');
            }

            extraInfoTextHelper.Append("Composers: ");
            extraInfoTextHelper.Append(composers);
        }

        if (extraInfoTextHelper.Length > 0)
        {
            SetFieldActive(extraInfoField, true);
            extraInfoField.text = extraInfoTextHelper.ToString();
        }
        else
        {
            SetFieldActive(extraInfoField, false);
        }
    }

    void WordWrap(StringBuilder fullText, int lineLength)
    {
        // Greedy wrap: LPC counts the characters on the current line, and a space that would take
        // the line past lineLength becomes a newline.
        int LPC = 1;
        int idx = 0;
        while (idx != -1 && idx < fullText.Length - 1)
        {
            int nextIdx = fullText.IndexOf(' ', idx + 1);
            if (nextIdx == -1)
            {
                // With no space left, the last word runs to the final character; this ends the
                // loop after it.
                nextIdx = fullText.Length - 1;
            }

            int wordLength = nextIdx - idx;
            if (LPC + wordLength <= lineLength)
            {
                LPC += wordLength;
                idx = nextIdx;
            }
            else
            {
                // Does not move idx forward, so the same word is measured again against the fresh
                // line.
                fullText[idx] = '\n';
                LPC = 0;
            }
        }
    }

    /// <summary>
    /// Fills the various fields with the proper values. Each field also has functionality in each of the
    /// set functions to determine whether the field should be populated and visible for those values.
    /// </summary>
    public void SetView(string title, string supertitle, string subtitle, string genre,
        string artist, string difficulty, string bio, string credit,
        string extracredit, string copyright, string lyrics, string composers, Sprite category, Color titleColor, Color otherFieldsColor,
        bool freeSong, bool unlockedSong)
    {
        // Setting the super title, sub title and title here. Will show and be invisible depending on if 
        // supertitle/subtitle exist.
        SetTitleFields(title, supertitle, subtitle, titleColor);

        // Setting the genre here. Will show and be invisible if genre exists or not.
        SetGenreField(genre, otherFieldsColor);

        // Setting the artist here. Will show and be invisible depending on if artist exists or not.
        SetArtistField(artist, otherFieldsColor);

        SetDifficultyField(difficulty, otherFieldsColor);

        SetBioField(bio);

        SetCreditsAndCopyrightField(credit, extracredit, copyright, lyrics, composers);

        SetCategoryImage(category);

        freeTag.SetActive(freeSong);
        // The free tag takes precedence; a free song never also shows the unlocked tag.
        unlockedTag.SetActive(!freeSong && unlockedSong);
    }

    /// <summary>
    /// Process to populate ui elements without Song instance and song data. Inspired by the <see cref="SetView"/> function.
    /// This is used if you intend to populate UI element components from scene objects that are not ultimately songs.
    /// </summary>
    public void SetViewForTickets(int numPrizes, Color titleColor, Color otherFieldsColor)
    {
        // Setting visible text.
        redemptionHelper.Length = 0;
        redemptionHelper.Append("AWARDING TICKETS");
        // Null super and sub titles make offsetSize 0, so the title sits at its original Y.
        SetTitleFields(redemptionHelper.ToString(), null, null, titleColor);

        redemptionHelper.Length = 0;
        redemptionHelper.Append(numPrizes);
        redemptionHelper.Append(" TICKETS WON");
        SetGenreField(redemptionHelper.ToString(), otherFieldsColor);

        redemptionHelper.Length = 0;
        // An empty artist hides the artist field.
        SetArtistField(redemptionHelper.ToString(), otherFieldsColor);

        // Passes an empty string, not null, so the difficulty field stays shown with no text.
        SetDifficultyField(string.Empty, otherFieldsColor);

        SetBioField(string.Empty);

        SetCreditsAndCopyrightField(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

        SetCategoryImage(null);

        freeTag.SetActive(false);
        unlockedTag.SetActive(false);
    }

    /// <summary>
    /// Process to populate ui elements without Song instance and song data. Inspired by the <see cref="SetView"/> function.
    /// This is used if you intend to populate UI element components from scene objects that are not ultimately songs.
    /// </summary>
    public void SetViewForSpins(int numSpins, bool startedSpin, Color titleColor, Color otherFieldsColor)
    {
        // Setting visible text.
        redemptionHelper.Length = 0;

        // Shows the song spins field if the user has song spins. 
        if (numSpins > 0)
        {
            redemptionHelper.Append(numSpins);
            redemptionHelper.Append(" SPIN");
            // Adds the plural only above one: 1 shows "1 SPIN" and 3 shows "3 SPINS". With zero
            // spins the text is empty and the genre field is hidden.
            if (numSpins > 1)
            {
                redemptionHelper.Append('S');
            }
        }

        // The genre text is kept and set after the title, so its width and position use this
        // title.
        string spinsText = redemptionHelper.ToString();

        redemptionHelper.Length = 0;
        redemptionHelper.Append("SPIN THE WHEEL");
        SetTitleFields(redemptionHelper.ToString(), null, null, titleColor);
        SetGenreField(spinsText, otherFieldsColor);

        redemptionHelper.Length = 0;

        // If the user hasn't started pressing the spin button then they're prompted to press it.
        if (!startedSpin)
        {
            redemptionHelper.Append("PRESS");
            redemptionHelper.Append("       ");
            redemptionHelper.Append('\r');
        }        

        SetArtistField(redemptionHelper.ToString(), otherFieldsColor);

        SetDifficultyField(string.Empty, otherFieldsColor);

        SetBioField(string.Empty);

        SetCreditsAndCopyrightField(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

        SetCategoryImage(null);

        freeTag.SetActive(false);
        unlockedTag.SetActive(false);
    }

    /// <summary>
    /// Sets the visibility of a text component.
    /// </summary>
    public void SetFieldActive(TextMeshProUGUI field, bool active)
    {
        // Calls SetActive only when the state actually changes.
        if (field.gameObject.activeSelf != active)
        {
            field.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Sets the visibility of the genre element.
    /// </summary>
    /// <param name="genreActive"> The desired visibility of the genre element.
    /// </param>
    public void SetGenreActive(bool genreActive)
    {
        SetFieldActive(genreField, genreActive);
    }

    /// <summary>
    /// Sets the visibility of the bio element.
    /// </summary>
    /// <param name="bioActive"> The desired visibility of the bio element.
    /// </param>
    public void SetBioActive(bool bioActive)
    {
        SetFieldActive(bioField, bioActive);
    }

    /// <summary>
    /// Sets the visibility of the song info element on the UI card.
    /// </summary>
    /// <param name="songInfoActive"> The desired visibility of the song info element.
    /// </param>
    public void SetSongInfoActive(bool songInfoActive)
    {
        if (songInfoParent.activeSelf != songInfoActive)
        {
            songInfoParent.SetActive(songInfoActive);
        }
    }

    /// <summary>
    /// Sets the visibility and enabled status of the card.
    /// </summary>
    /// <param name="active"> The desired visibility and enabled status of the card.
    /// </param>
    public void SetActive(bool active)
    {
        // Turning the Canvas off hides the card but leaves its GameObject and scripts running.
        if (canvas.enabled != active)
        {
            canvas.enabled = active;
        }
    }


    public bool IsActive()
    {
        return canvas.enabled;
    }
}

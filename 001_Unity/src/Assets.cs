/*
 * Holds the shared art references, skin palettes and song-loading state, and other code reaches it
 * through the static instance set in Awake. LoadSongData runs LoadMusic, which waits while a video
 * is flagged as loading and then waits for AssetLoader to have the song's data. It then fetches
 * the clip into song.music and records a null result in a flag, which LoadSongData moves into the
 * static errorLoading. SwitchSkin advances noteColorsSelection, and SetSkin turns that index into
 * a note palette, a receptor texture and a song-select skin. GetBadge maps a level number to a
 * medal sprite and color, and Update runs a video countdown while videos are enabled.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[Serializable]
public class Assets : MonoBehaviour
{
    /// <summary>
    /// Unity applies Inspector-serialized values after construction, so these defaults only hold
    /// for fields the scene leaves unset.
    /// </summary>
    public Assets()
    {
        noteColorsMax = 6;
        shadeLogo = 0.8f;
        shadeSwirl = 0.9f;
        shadeBack = 0.5f;
        randomVideos = true;
        timeBetweenRandomVideos = 15f;
    }

    public virtual void Awake()
    {
        // The static reference is only valid after this Awake has run, and if several Assets
        // components wake, the last one wins.
        instance = this;
    }

    public virtual void Start()
    {
        // This always starts on the neon palette, whatever noteColorsSelection holds; only SetSkin
        // applies the stored selection.
        noteColors = noteColorsNeon;
    }

    public virtual void GetBadge(Image inputImage, int inputLevelInt)
    {
        var num = (float) inputLevelInt;
        Sprite sprite = null;
        Color color = new Color();

        // Level modulo 25, divided by 5, gives a tier from 0 up to under 5. Level 37 gives 12 / 5
        // = 2.4, so medalSprites[2]; level 24 gives 4.8, so medalSprites[4]; level 50 gives 0, so
        // medalSprites[0]. Negative levels give a negative remainder and land on medalSprites[0].
        if (!(num%25/5f < 4f))
        {
            sprite = medalSprites[4];
        }
        else if (!(num%25/5f < 3f))
        {
            sprite = medalSprites[3];
        }
        else if (!(num%25/5f < 2f))
        {
            sprite = medalSprites[2];
        }
        else if (!(num%25/5f < 1f))
        {
            sprite = medalSprites[1];
        }
        else
        {
            sprite = medalSprites[0];
        }

        // The color follows the band of 25: 0–24 uses medalColors[0], 25–49 uses [1], 50–74 uses
        // [2], and 75 and up uses [3], so level 37 gets medalColors[1].
        if (!(num < 75))
        {
            color = medalColors[3];
        }
        else if (!(num < 50))
        {
            color = medalColors[2];
        }
        else if (!(num < 25))
        {
            color = medalColors[1];
        }
        else
        {
            color = medalColors[0];
        }

        inputImage.sprite = sprite;
        inputImage.color = color;
    }

    public virtual Texture2D GetDefaultCDImage()
    {
        return defaultCDMobile;
    }

    public virtual void GetVideoFiles()
    {
    }

    public virtual IEnumerator LoadMusic()
    {
        // Polls once per frame and only continues after loadingVideo is false.
        while (loadingVideo)
        {
            yield return null;
        }

        string uniqueName = song.GetUniqueName();

        yield return StartCoroutine_Auto(AssetLoader.instance.WaitForSongSpecificDataToLoad(uniqueName,
            GlobalVars.instance.stereoAudio));

        song.music = AssetLoader.instance.GetSongSpecificMusic(uniqueName, song.musicFileName.ToString(),
            GlobalVars.instance.stereoAudio);

        // A null clip only raises the private flag; LoadSongData turns it into the static
        // errorLoading.
        if (song.music == null)
        {
            errorLoadingMusic = true;
        }
    }

    public virtual IEnumerator LoadSongData()
    {
        // Runs LoadMusic to completion, then copies any failure into errorLoading and clears the
        // private flag so the next load starts fresh; errorLoading itself is never cleared here.
        yield return StartCoroutine_Auto(LoadMusic());

        if (errorLoadingMusic)
        {
            errorLoading = true;
        }

        errorLoadingMusic = false;
    }

    public virtual void Update()
    {
        if (!GlobalVars.instance.showVideos)
        {
            return;
        }

        // While positive, the countdown drops by the frame time; once it is zero or below,
        // song.restartMovie is set false on every frame.
        if (!(timeVideoElapsed <= 0))
        {
            timeVideoElapsed = (float) (timeVideoElapsed - PreciseTime.deltaTime);
        }
        else
        {
            song.restartMovie = false;
        }
    }

    public virtual void SwitchSkin()
    {
        noteColorsSelection++;

        // Wraps the selection back to 0 after noteColorsMax - 1, so the default max of 6 cycles
        // through 0 to 5.
        if (noteColorsSelection > noteColorsMax - 1)
        {
            noteColorsSelection = 0;
        }

        SetSkin();
    }

    public virtual void SetSkin()
    {
        // Each selection from 0 to 6 picks one palette; any other value leaves noteColors as it
        // was.
        if (noteColorsSelection == 0)
        {
            noteColors = noteColorsNeon;
        }
        else
        {
            if (noteColorsSelection == 1)
            {
                noteColors = noteColorsHero;
            }
            else
            {
                if (noteColorsSelection == 2)
                {
                    noteColors = noteColorsPopn;
                }
                else
                {
                    if (noteColorsSelection == 3)
                    {
                        noteColors = noteColorsBM;
                    }
                    else
                    {
                        if (noteColorsSelection == 4)
                        {
                            noteColors = noteColorsPump;
                        }
                        else
                        {
                            if (noteColorsSelection == 5)
                            {
                                noteColors = noteColorsO2;
                            }
                            else
                            {
                                if (noteColorsSelection == 6)
                                {
                                    noteColors = noteColorsNote;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Recolors each receptor that exists, so the receptors show the new palette at once.
        for (int i = 0; i < Notefield.notePanels; i++)
        {
            if (Notefield.instance.receptorTransforms[i] != null)
            {
                ((ReceptorDisplay) Notefield.instance.receptorTransforms[i].GetComponent(typeof (ReceptorDisplay)))
                    .SetColorRing(i);
            }
        }

        if (receptorMaterial != null)
        {
            // skinTextures must have an entry at every selection index in use, or this indexing
            // throws.
            receptorMaterial.mainTexture = skinTextures[noteColorsSelection];
        }

        if (SongSelect.instance != null)
        {
            SongSelect.instance.SetSkin(noteColorsSelection);
        }
    }

    public virtual void Main()
    {
    }

    [NonSerialized] public static Assets instance;

    public Material[] videoMaterial;

    public Texture2D testPattern;

    public Texture2D defaultCD;

    public Texture2D defaultCDMobile;

    public Material[] billboardMaterial;

    public Material[] worldMaterial;

    public GameObject notePrefab;

    public GameObject noteHoldPrefab;

    public GameObject noteHoldConnectorPrefab;

    public GameObject lifeGraphic;

    public Texture2D[] skinTextures;

    public Material noteMaterial;

    public Material receptorMaterial;

    public int noteColorsMax;

    public int noteColorsSelection;

    public GameObject[] textItems;

    public Color[] tubeTimingColors;

    public Color[] noteColors;

    public Color[] noteColorsNeon;

    public Color[] noteColorsHero;

    public Color[] noteColorsPopn;

    public Color[] noteColorsBM;

    public Color[] noteColorsPump;

    public Color[] noteColorsO2;

    public Color[] noteColorsNote;

    public Color[] noteColorsRainbow;

    public Color[] noteColorsExperiment;

    public Color metalColor;

    public Color centerColor;

    public float shadeLogo;

    public float shadeSwirl;

    public float shadeBack;

    public GameObject receptorPrefab;

    public Texture2D[] difficultyBanner;

    public Sprite[] difficultySprites;

    public Texture2D defaultAvatar;

    public Sprite defaultAvatarSprite;

    public bool randomVideos;

    public Sprite[] loadingScreens;

    public Sprite[] categoryImage;

    public Sprite[] medalSprites;

    public Color[] medalColors;

    [NonSerialized] public static bool usingGenericVideo;

    public float timeVideoElapsed;

    public float timeBetweenRandomVideos;

    public SongInfo song;

    private bool loadingVideo;

    private string fileExtension;

    private bool errorLoadingMusic;

    [NonSerialized] public static bool errorLoading;
}

/*
 * Shows a song banner on a screen renderer. Start points the renderer at the shared video material
 * and, with videos off, shows the test pattern, then after half a second replaces it with a
 * banner. ChangeVideoScreen uses the song-select selection's banner in menu states, otherwise the
 * banner of the SongInfo on the Game Settings object, and falls back to the test pattern. Because
 * the texture is set on sharedMaterial, every renderer using that material changes with it.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class Billboard : MonoBehaviour
{
    public Billboard()
    {
        timeBetweenRandomVideos = 15f;
        // A single WaitForSeconds is built once and reused by every delayed change.
        changeScreenWait = new WaitForSeconds(0.5f);
    }

    public virtual void Awake()
    {
        if (attractBillboard)
        {
            transform.parent.gameObject.SetActive(false);
        }
    }

    public virtual void LoadScripts()
    {
        // Looks the object up by name on each call; ChangeVideoScreen calls this again whenever
        // either reference is still missing.
        GameObject gameObject = GameObject.Find("Game Settings");
        song = (SongInfo) gameObject.GetComponent(typeof (SongInfo));
        screenRenderer = (Renderer) GetComponent(typeof (Renderer));
    }

    public virtual void Start()
    {
        LoadScripts();
        timeVideoElapsed = 0;
        screenRenderer.sharedMaterial = Assets.instance.videoMaterial[2];

        if (!GlobalVars.instance.showVideos)
        {
            UpdateVideoScreen();
        }
    }

    public virtual void UpdateVideoScreen()
    {
        screenRenderer.sharedMaterial.mainTexture = Assets.instance.testPattern;
        StartCoroutine_Auto(ChangeVideoScreenAfterDelay());
    }

    public virtual IEnumerator ChangeVideoScreenAfterDelay()
    {
        // Each call stamps its start time, and a newer call during the 0.5 s wait overwrites the
        // stamp, so only the latest call changes the screen.
        double startTime = PreciseTime.time;
        lastScreenChangeStart = startTime;
        yield return changeScreenWait;
        if (startTime != lastScreenChangeStart)
        {
            yield break;
        }

        ChangeVideoScreen();
    }

    public virtual void ChangeVideoScreen()
    {
        if (song == null || screenRenderer == null)
        {
            LoadScripts();
        }

        if (SongSelect.instance != null && SongSelect.instance.selectedSongInfo != null)
        {
            if (GlobalVars.playerstate == state.redemption || GlobalVars.playerstate == state.songselect ||
                GlobalVars.playerstate == state.difficultyselect || GlobalVars.playerstate == state.netlobby)
            {
                screenRenderer.sharedMaterial.mainTexture = SongSelect.instance.selectedSongInfo.banner == null
                    ? Assets.instance.testPattern
                    : SongSelect.instance.selectedSongInfo.banner;
                return;
            }
        }

        if (song != null && song.banner != null)
        {
            screenRenderer.sharedMaterial.mainTexture = song.banner;
        }
        else
        {
            screenRenderer.sharedMaterial.mainTexture = Assets.instance.testPattern;
        }
    }

    public virtual void Main()
    {
    }

    public Texture2D songTexture;

    public bool attractBillboard;

    public bool textureSet;

    public bool fastForward;

    public bool videoRunning;

    public float timeBetweenRandomVideos;

    public float timeVideoElapsed;

    private SongInfo song;

    private Renderer screenRenderer;

    private YieldInstruction changeScreenWait;

    public double lastScreenChangeStart;
}

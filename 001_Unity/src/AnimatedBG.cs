/*
 * Animates a background in time with a fixed tempo. Every frame the background image's scale
 * pulses once per beat, and the colour overlays in colorLanes fade out. At each beat one randomly
 * chosen lane, and sometimes a second, jumps back to full alpha. Update drives both animations
 * from PreciseTime, so Start must run first to record the image's resting scale and hide every
 * lane.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityEngine.UI;
using UnityScript.Lang;

[Serializable]
public class AnimatedBG : MonoBehaviour
{
    public float colorMaxAlpha;

    public Transform bgImage;

    public Graphic[] colorLanes;

    private Vector2 initialScale;

    private float bpm;

    private Vector2 bgPos;

    private Vector4 bgBounds;

    private float bgMaxSpeed;

    private float bgMinSpeed;

    private Vector2 bgSpeed;

    private float bgPulse;

    private float colorFadeSpeed;

    private float colorSpeed;

    private int colorCycle;

    private int colorCycle2;

    private double lastModu;

    private double thisModu;

    private bool nextColor;

    private bool revColor;

    private int lastCycle;

    private int lastCycle2;

    private bool doubleCycle;

    public AnimatedBG()
    {
        colorMaxAlpha = 0.5f;
        // Tempo in beats per minute; at 120 a beat lasts 60/120 = 0.5 seconds, the period both
        // animations wrap on.
        bpm = 120f;
        bgPos = new Vector2(0, 0);
        bgBounds = new Vector4(-10f, 10f, -5f, 5f);
        bgMaxSpeed = 0.05f;
        bgMinSpeed = 0.01f;
        bgPulse = 0.08f;
        colorFadeSpeed = 1.5f;
        colorSpeed = 1f;
        // -1 means no lane chosen yet; it equals lastCycle, so the selection loop always runs on
        // the first beat.
        colorCycle = -1;
        colorCycle2 = -1;
        lastCycle = -1;
        lastCycle2 = -1;
    }

    public virtual void Start()
    {
        initialScale = new Vector2(bgImage.localScale.x, bgImage.localScale.y);
        bgSpeed = new Vector2(bgMaxSpeed, bgMaxSpeed);
        int i = 0;
        Color color;
        while (i < colorLanes.get_length())
        {
            color = colorLanes[i].color;
            color.a = 0;
            colorLanes[i].color = color;
            i++;
        }
    }

    public virtual void Update()
    {
        AnimateBackground();
        AnimateColors();
    }

    public virtual void AnimateBackground()
    {
        // Seconds since the current beat began, running from 0 up to the beat length.
        double beatPhase = PreciseTime.time % (60f / bpm);
        // Scale shrinks linearly through the beat: at 120 bpm and pulse 0.08 it is initial+0.08 on
        // the beat and nearly initial+0.04 just before the next, then jumps back up.
        double scaleX = initialScale.x + bgPulse - bgPulse * beatPhase;
        // localScale hands back a struct copy, so the edited vector must be assigned back for the
        // transform to change.
        Vector3 localScale = bgImage.localScale;
        localScale.x = (float)scaleX;
        bgImage.localScale = localScale;
        double scaleY = initialScale.y + bgPulse - bgPulse * beatPhase;
        Vector3 vector = bgImage.localScale;
        vector.y = (float)scaleY;
        bgImage.localScale = vector;
    }

    public virtual void AnimateColors()
    {
        // With colorSpeed 1 this matches the 0.5 s pulse period; a larger colorSpeed shortens it.
        thisModu = PreciseTime.time % (60f / (bpm * colorSpeed));
        // The remainder dropping below last frame's value means the period wrapped, so a new beat
        // has started.
        if (thisModu < lastModu)
        {
            // One chance in four of lighting a second lane this beat.
            if (UnityEngine.Random.Range(0, 4) == 0)
                doubleCycle = true;
            else
                doubleCycle = false;
            // Re-rolls until the lane differs from both lanes lit on the previous beat, so no lane
            // flashes twice in a row.
            while (colorCycle == lastCycle || colorCycle == lastCycle2)
                colorCycle = UnityEngine.Random.Range(0, colorLanes.Length);
            while (doubleCycle && (colorCycle2 == lastCycle2 || colorCycle2 == lastCycle))
                colorCycle2 = UnityEngine.Random.Range(0, colorLanes.Length);
            nextColor = true;
        }

        if (colorCycle > colorLanes.Length - 1)
        {
            revColor = true;
            colorCycle = colorLanes.Length - 2;
        }
        else if (colorCycle < 0)
        {
            revColor = false;
            colorCycle = 1;
        }

        int i = 0;
        while (i < colorLanes.get_length())
        {
            if (!(colorLanes[i].color.a <= 0))
            {
                // Fades by 60/bpm × colorFadeSpeed per second, which is 0.75 per second at the
                // defaults, so a lane at alpha 0.5 reaches zero in about two-thirds of a second;
                // the check above stops the fade once alpha is at or below zero.
                double alpha = colorLanes[i].color.a - 60f / bpm * colorFadeSpeed * PreciseTime.deltaTime;
                Color color = colorLanes[i].color;
                color.a = (float)alpha;
                colorLanes[i].color = color;
            }

            // Clearing nextColor once the lane is lit makes the flash happen on one frame per
            // beat, not on every frame.
            if (nextColor && i == colorCycle)
            {
                Color color2 = colorLanes[i].color;
                color2.a = colorMaxAlpha;
                colorLanes[i].color = color2;
                nextColor = false;
            }

            if (doubleCycle && i == colorCycle2)
            {
                Color color3 = colorLanes[i].color;
                color3.a = colorMaxAlpha;
                colorLanes[i].color = color3;
                doubleCycle = false;
            }

            i++;
        }

        // Kept for the wrap test and the no-repeat rule on the next beat.
        lastModu = thisModu;
        lastCycle = colorCycle;
        lastCycle2 = colorCycle2;
    }

    public virtual void Main()
    {
    }
}

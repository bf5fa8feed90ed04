/*
 * Drives a full-screen fade overlay and a short flash overlay. Both are GUITextures on child
 * objects and are reached through the static instance. Fade, FadeIn, FadeOut and FadeDip only set
 * a target direction, colour and duration. Update then moves fadeAmount toward 0 or 1 with
 * PreciseTime, deactivates the overlay when it clears, and redraws both overlays. The coroutines
 * let callers wait until a fade has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;
using UnityEngine;

[Serializable]
public class Fader : MonoBehaviour
{
	[NonSerialized]
	public static Fader instance;

	public float fadeAmount;

	public float fadeTime;

	public int fadeDirection;

	public Color fadeColor;

	public Rect fadeRect;

	public bool onTest;

	private float flashRem;

	public float flashFor;

	public float flashOpacity;

	public Color flashColor;

	private Color fadeColorTemp;

	private float fadeTimeTemp;

	private bool dip;

	public bool loaded;

	public GameObject blackFade;

	public GameObject flashFade;

	private GUITexture blackFadeGUI;

	private GUITexture flashFadeGUI;

	public Fader()
	{
		fadeTime = 1f;
		fadeDirection = 1;
		flashFor = 1f;
		flashOpacity = 0.75f;
	}

	public virtual void Awake()
	{
		instance = this;
	}

	public virtual void Start()
	{
		fadeRect.width = SetCameraToAspectRatio.GetScaledScreenWidth(9f, 16f);
		fadeRect.height = SetCameraToAspectRatio.GetScaledScreenHeight(9f, 16f);
		// Both overlays share the rect sized by the aspect helper with 9 and 16.
		blackFadeGUI = (GUITexture)blackFade.GetComponent(typeof(GUITexture));
		blackFadeGUI.pixelInset = fadeRect;
		flashFadeGUI = (GUITexture)flashFade.GetComponent(typeof(GUITexture));
		flashFadeGUI.pixelInset = fadeRect;
	}

	public virtual IEnumerator WaitForFadeIn()
	{
		FadeIn();
		// Already clear: Update only steps fadeAmount while it is above 0, so it would never hide
		// the overlay that Fade just showed, and the wait below would never end.
		if (fadeAmount <= 0f)
		{
			blackFade.SetActive(false);
		}
		while (blackFade.activeSelf)
		{
			yield return null;
		}
	}

	public virtual IEnumerator WaitForFadeOut()
	{
		FadeOut();
		while (fadeAmount < 1f)
		{
			yield return null;
		}
	}

	public virtual void Update()
	{
		if (flashRem > 0f)
		{
			flashRem -= (float)PreciseTime.deltaTime;
		}
		else
		{
			flashFade.SetActive(false);
		}
		if (fadeDirection == 1 && fadeAmount < 1f)
		{
			// Steps at 1/fadeTimeTemp per second; with a time of 0.5, a 0.1 s frame adds 0.2.
			fadeAmount += (float)PreciseTime.deltaTime * (1f / fadeTimeTemp);
			if (fadeAmount >= 1f)
			{
				loaded = true;
				fadeAmount = 1f;
				// Completes a dip: the fade clears again with the same colour and duration.
				if (dip)
				{
					dip = false;
					Fade(0f, fadeColorTemp, fadeTimeTemp);
				}
			}
		}
		else if (fadeDirection == 0 && fadeAmount > 0f)
		{
			fadeAmount -= (float)PreciseTime.deltaTime * (1f / fadeTimeTemp);
			if (fadeAmount <= 0f)
			{
				loaded = false;
				fadeAmount = 0f;
				blackFade.SetActive(false);
			}
		}
		DrawFader();
	}

	public virtual void FadeOut()
	{
		Fade(1f, fadeColor, fadeTime);
	}

	public virtual void FadeDip(Color col, float time)
	{
		// The dip only runs when the fade is not already full; a full fade just clears instead.
		dip = fadeAmount < 1f;
		// Halved so that going out and coming back fill the whole time; FadeDip(c, 2) takes 1 s
		// each way.
		Fade(dip ? 1f : 0f, col, time / 2f);
	}

	public virtual void FadeIn()
	{
		Fade(0f, fadeColor, fadeTime);
	}

	public virtual void Fade(float direction, Color col, float time)
	{
		// The cast truncates, so only 1 means fade out; 0 and any fraction below 1 mean fade in.
		fadeDirection = (int)direction;
		fadeColorTemp = col;
		fadeTimeTemp = time;
		blackFade.SetActive(true);
	}

	public virtual void EnableFaders()
	{
		if (flashRem <= 0f)
		{
			flashFade.SetActive(false);
		}
		else
		{
			flashFade.SetActive(true);
		}
		if (fadeAmount <= 0f)
		{
			blackFade.SetActive(false);
		}
		else
		{
			blackFade.SetActive(true);
		}
	}

	public virtual void DrawFader()
	{
		if (blackFade.activeSelf)
		{
			blackFadeGUI.color = fadeColorTemp;
			// A full fade writes an alpha of 0.5.
			float fadeAlpha = fadeAmount * 0.5f;
			Color color = blackFadeGUI.color;
			float num2 = color.a = fadeAlpha;
			Color color2 = blackFadeGUI.color = color;
		}
		if (flashFade.activeSelf)
		{
			flashFadeGUI.color = flashColor;
			// Fades linearly as flashRem runs down; with flashFor 1, flashRem 0.5 and opacity 0.75
			// the alpha is 0.1875.
			float flashAlpha = flashRem / flashFor * flashOpacity * 0.5f;
			Color color3 = flashFadeGUI.color;
			float num4 = color3.a = flashAlpha;
			Color color2 = flashFadeGUI.color = color3;
		}
	}

	public virtual void CoinFlash()
	{
		flashRem = flashFor;
		flashFade.SetActive(true);
	}

	public virtual void Main()
	{
	}
}

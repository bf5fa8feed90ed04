/*
 * Drives one song entry in a list. It shows placeholder text or banner art from the attached
 * SongInfo and places status tags at a fixed right-hand x position. Tags are created on first need
 * as children of the entry, and after that they are only hidden and shown. SetTags rebuilds the
 * tags in a fixed order, and the Show coroutines wait half a second before refreshing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class SongItem : MonoBehaviour
{
	public int ID;
	public bool selected;
	public TextMeshPro title;
	public TextMeshPro artist;
	private GameObject freeTag;
	private GameObject popTag;
	private GameObject newTag;
	private GameObject boughtTag;
	public Sprite[] possibleMultiIcons;
	public SpriteRenderer multiIcon;
	public TextMeshPro maxDifficulty;
	public float monoSpacing = 0.23f;
	private Renderer bannerRenderer;
	private SongInfo song;
	private bool showingPopularity;

	/// <summary>
	/// Caches the SongInfo and Renderer on the first call, so Start, ReplaceBanner and SetTags work
	/// even when they run before Start.
	/// </summary>
	public virtual void LoadScripts()
	{
		if (song == null)
		{
			song = GetComponent<SongInfo>();
		}
		if (bannerRenderer == null)
		{
			bannerRenderer = GetComponent<Renderer>();
		}
	}

	public virtual void Start()
	{
		LoadScripts();
		if (string.IsNullOrEmpty(title.text))
		{
			title.text = "...";
		}
		if (string.IsNullOrEmpty(artist.text))
		{
			// The TextMeshPro mspace rich-text tag draws the placeholder with a fixed character
			// width of monoSpacing.
			artist.text = "<mspace=" + monoSpacing + ">LOADING</mspace>";
		}
		if (song.banner != null)
		{
			ReplaceBanner();
		}
	}

	public virtual void ReplaceBanner()
	{
		if (song == null)
		{
			LoadScripts();
		}
		// With a banner texture the title and artist labels are hidden because the art replaces
		// them; without one the labels are shown instead.
		if (song.banner != null)
		{
			bannerRenderer.material.mainTexture = song.banner;
			title.gameObject.SetActive(false);
			artist.gameObject.SetActive(false);
		}
		else
		{
			title.gameObject.SetActive(true);
			artist.gameObject.SetActive(true);
		}
		bannerRenderer.enabled = true;
	}

	public virtual IEnumerator ShowDifficulty()
	{
		yield return new WaitForSeconds(0.5f);
		HideDifficulty();
		SetTags(GlobalVars.instance.playerSortType);
		maxDifficulty.gameObject.SetActive(true);
		// F0 formats the maximum difficulty with no decimals, so 7.6 is shown as 8.
		maxDifficulty.text = song.GetMaxDifficulty().ToString("F0");
	}

	public virtual void HideDifficulty()
	{
		maxDifficulty.gameObject.SetActive(false);
	}

	public virtual IEnumerator ShowPopularity()
	{
		yield return new WaitForSeconds(0.5f);
		HideDifficulty();
		SetTags(GlobalVars.instance.playerSortType);
	}

	public virtual void ShowMulti(int players)
	{
		// Walks the thresholds from the last index down and uses the icon at the first index the
		// player count reaches. With thresholds {2, 5, 10} and 7 players that is index 1; if no
		// threshold is reached, the icon is hidden.
		for (int i = GlobalVars.multiIconThreshold.Length - 1; i >= 0; --i)
		{
			if (players >= GlobalVars.multiIconThreshold[i])
			{
				multiIcon.sprite = possibleMultiIcons[i];
				multiIcon.gameObject.SetActive(true);
				return;
			}
		}
		multiIcon.gameObject.SetActive(false);
	}

	public virtual void SetNewTag()
	{
		if (song.newTrack)
		{
			if (newTag == null)
			{
				newTag = (GameObject) Instantiate(Assets.instance.textItems[0], transform.position, transform.rotation);
				newTag.name = "TAG: NEW";
				newTag.transform.SetParent(transform, true);
			}
			var xPos = 3.43f;
			var positionNew = newTag.transform.localPosition;
			positionNew.x = xPos;
			newTag.transform.localPosition = positionNew;
			// Moves the new tag to the upper row (y 0.25) when a popularity tag will also show,
			// using the same test as SetPopTag.
			if (song.popularity >= 0)
				if (song.popularity < 10 || GlobalVars.instance.playerSortType == SongSortOrder.PopularityOrder)
				{
					var yPosTop = 0.25f;
					var positionTop = newTag.transform.localPosition;
					positionTop.y = yPosTop;
					newTag.transform.localPosition = positionTop;
				}
			newTag.SetActive(true);
		}
	}

	public virtual void SetBoughtTag()
	{
		if (song.OwnedSong())
		{
			if (boughtTag == null)
			{
				boughtTag = (GameObject) Instantiate(Assets.instance.textItems[6], transform.position, transform.rotation);
				boughtTag.name = "TAG: BOUGHT";
				Vector3 scale = boughtTag.transform.localScale;
				// SetParent with worldPositionStays rewrites local scale to keep the world scale,
				// so the prefab's local scale is restored afterwards.
				boughtTag.transform.SetParent(transform, true);
				boughtTag.transform.localScale = scale;
			}
			var xPos = 3.43f;
			var positionNew = boughtTag.transform.localPosition;
			positionNew.x = xPos;
			boughtTag.transform.localPosition = positionNew;
			boughtTag.SetActive(true);
		}
	}

	public virtual void SetPopTag()
	{
		if (song.popularity >= 0)
			if (song.popularity < 10 || GlobalVars.instance.playerSortType == SongSortOrder.PopularityOrder)
			{
				if (popTag == null)
				{
					popTag = (GameObject) Instantiate(Assets.instance.textItems[2], transform.position, transform.rotation);
					var tagText = popTag.GetComponent<TextMeshPro>();
					// Text is set only when the tag is first created. Popularity is zero-based, so
					// popularity 0 shows as TOP 1.
					tagText.text += " " + (song.popularity+1).ToString("F0");
					popTag.name = "TAG: TOP " + song.popularity;
					popTag.transform.SetParent(transform, true);
				}
				var xPos = 3.43f;
				var positionTop = popTag.transform.localPosition;
				positionTop.x = xPos;
				popTag.transform.localPosition = positionTop;
				// Drops to the lower row (y -0.25) when a new or free tag may take the upper row.
				if (song.newTrack || song.IsFree())
				{
					var yPosTop = -0.25f;
					var positionTopY = popTag.transform.localPosition;
					positionTopY.y = yPosTop;
					popTag.transform.localPosition = positionTopY;
				}
				popTag.SetActive(true);
				showingPopularity = true;
			}
	}

	public virtual void SetFreeTag()
	{
		if (!GlobalVars.instance.freePlay && song.IsFree())
		{
			if (freeTag == null)
			{
				freeTag = (GameObject) Instantiate(Assets.instance.textItems[1], transform.position, transform.rotation);
				freeTag.name = "TAG: FREE";
				freeTag.transform.SetParent(transform, true);
			}
			var xPos = 3.43f;
			var positionNew = freeTag.transform.localPosition;
			positionNew.x = xPos;
			freeTag.transform.localPosition = positionNew;
			// Depends on SetPopTag running first in SetTags, because that sets the flag that moves
			// this tag to the upper row.
			if (showingPopularity)
			{
				var yPosTop = 0.25f;
				var positionTop = freeTag.transform.localPosition;
				positionTop.y = yPosTop;
				freeTag.transform.localPosition = positionTop;
			}
			freeTag.SetActive(true);
		}
	}

	public virtual void SetTags(SongSortOrder sortOrder)
	{
		LoadScripts();
		if (freeTag != null)
			freeTag.gameObject.SetActive(false);
		if (popTag != null)
			popTag.gameObject.SetActive(false);
		if (newTag != null)
			newTag.gameObject.SetActive(false);
		if (boughtTag != null)
			boughtTag.gameObject.SetActive(false);

		// Sorting by difficulty shows no tags. All tags are hidden above, so tags left from an
		// earlier sort disappear.
		if (sortOrder != SongSortOrder.DifficultyOrder)
		{
			SetNewTag();
			SetPopTag();
			SetFreeTag();
			SetBoughtTag();
		}
	}
}

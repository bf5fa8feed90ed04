/*
 * Manages the song wheel's sort order and the row of CDs beside it. LoadInAssets pulls each song's
 * banner, CD image and sample through AssetLoader, counts the song as loaded and re-places the
 * CDs. OrderSongWheel builds orderList, a permutation of indexes into originalSongTransforms, for
 * the chosen sort. It then rebuilds songTransforms and cdTransforms from the selectable songs in
 * that order and finds the previous selection again by its unique name. PositionCDs snaps each CD,
 * and UpdateCDs eases it, to a slot set by its circular distance from selectedID; FlipCD spins one
 * CD, and LoadDifficulties builds the difficulty items for the current song.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using Array = UnityScript.Lang.Array;

public partial class SongSelect : MonoBehaviour
{

	/// <summary>
	/// Coroutine run once per song. It does nothing when AssetLoader.instance is null, so the
	/// loaded counter and progress display only advance while a loader exists.
	/// </summary>
	public virtual IEnumerator LoadInAssets(SongInfo songInfoToLoad, SongItem songItemToLoad, Transform cdTransform)
	{
		if (AssetLoader.instance != null)
		{
			string songName = songInfoToLoad.GetUniqueName();
			// Waits until the loader has this song's selection data, so the banner, CD and sample
			// lookups below can read it.
			yield return StartCoroutine(AssetLoader.instance.WaitForSongSelectionDataToLoad(songName, GlobalVars.instance.stereoAudio));
			Texture2D newBanner = AssetLoader.instance.GetBannerImage(songName, songInfoToLoad.bannerFileName.ToString(), GlobalVars.instance.stereoAudio);
			if (newBanner != null)
			{
				songInfoToLoad.banner = newBanner;
				songItemToLoad.ReplaceBanner();

				// The video screens and info panel are refreshed only when the item is the one
				// currently selected, so a late banner shows up at once without touching other
				// songs.
				if (songItemToLoad.ID == HelperMethods.Decrypt(selectedID))
				{
					if (!GlobalVars.instance.showVideos)
						worldScreenController.UpdateVideoScreens();

					SongSelectGUI.instance.ShowSongInfo(HelperMethods.Decrypt(selectedID));
				}
			}

			Texture2D newCDTitle = AssetLoader.instance.GetCDImage(songName, songInfoToLoad.cdFileName.ToString(), GlobalVars.instance.stereoAudio);
			if (newCDTitle != null)
				SetCDTitle(songInfoToLoad, cdTransform, newCDTitle);

			// The sample and the unload below are keyed on the lower-cased short title, while the
			// wait and the banner and CD lookups above use GetUniqueName.
			AudioClip newSample = AssetLoader.instance.GetSample(songInfoToLoad.shortTitle.ToString().ToLower(), songInfoToLoad.sampleFileName.ToString(), GlobalVars.instance.stereoAudio);
			if (newSample != null)
				songInfoToLoad.sample = newSample;

			// Unloads the selection data only after the banner, CD image and sample have been
			// taken from it.
			AssetLoader.instance.UnloadSongSelectionData(songInfoToLoad.shortTitle.ToString().ToLower(), false, GlobalVars.instance.stereoAudio);
			numSongsLoaded++;
			GlobalVars.instance.SetSongProgressDisplay((float)numSongsLoaded, (float)GetSongsNeededToLoad());
			songsContainer.name = "Songs (" + numSongsLoaded + ")";
			CDsContainer.name = "CDs (" + numSongsLoaded + ")";
			// Re-places every CD, not just this one, because a newly loaded CD must join the row
			// at its slot.
			PositionCDs();
		}
	}

	/// <summary>
	/// Fisher–Yates shuffle done in place. The integer Random.Range excludes its upper bound, so j
	/// lies in 0..i. For example, with length 3, i=2 swaps with one of 0..2, then i=1 swaps with 0
	/// or 1.
	/// </summary>
	public static void RandomizeArray(Array arr)
	{
		for (int i = arr.length - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			object temp = arr[i];
			arr[i] = arr[j];
			arr[j] = temp;
		}
	}

	public virtual void ResetOrderSongWheel()
	{
		// Skipped until loading has finished, since OrderSongWheel indexes songTransforms and its
		// SongInfo components.
		if (loadComplete == true)
		{

			OrderSongWheel(true, false);
			
			// Hides one small sort marker for each SongSortOrder value, so smallSortObjects needs
			// at least that many entries; then only the current order's marker is shown.
			for (int i = 0; i < Enum.GetValues(typeof(SongSortOrder)).Length; i++)
				SongSelectGUI.instance.smallSortObjects[i].SetActive(false);

			SongSelectGUI.instance.smallSortObjects[(int)currentSongOrder].SetActive(true);
		}
	}

	public virtual void OrderSongWheel(bool resetOrder, bool nextOrder)
	{
		// The index starts from the current order. Reset takes precedence over next, and the index
		// wraps to 0 after the last enum value.
		int orderIndex = (int)currentSongOrder;
		if (GlobalVars.instance != null)
			GlobalVars.instance.ClearUnlockCounts();

		if (resetOrder)
			orderIndex = (int)GlobalVars.instance.defaultSortType;
		else if (nextOrder)
			orderIndex++;

		if (orderIndex >= Enum.GetValues(typeof(SongSortOrder)).Length)
			orderIndex = 0;

		// Lazily creates orderList as the identity permutation 0..n-1 on the first call. The view
		// list receives only the view at index 0.
		if (orderList == null)
		{
			SongSelectGUI.instance.originalSongViews = new List<UISongView>(SongSelectGUI.instance.songViews.Count);
			for (int i = 0; i < songTransforms.Count; i++)
			{
				if (i == 0) SongSelectGUI.instance.originalSongViews.Add(SongSelectGUI.instance.songViews[i]);
			}

			orderList = new List<int>(songTransforms.Count);
			for (int i = 0; i < songTransforms.Count; i++)
				orderList.Add(i);
		}

		if (nextOrder)
		{
			// Stops any running sort-image coroutine first, so quick presses don't leave two
			// overlapping displays.
			if (showSortImageCoroutine != null)
			{
				StopCoroutine(showSortImageCoroutine);
				showSortImageCoroutine = null;
			}

			showSortImageCoroutine = StartCoroutine(SongSelectGUI.instance.ShowSortImage((SongSortOrder)orderIndex));
		}


		currentSongOrder = (SongSortOrder)orderIndex;
		// The selected song's unique name is read now, before songTransforms is cleared and
		// refilled, so the same song can be found again afterwards.
		string selectedUniqueName = (((SongInfo)songTransforms[HelperMethods.Decrypt(selectedID)].GetComponent(typeof(SongInfo))).GetUniqueName());
		SongInfo currentSong = null;
		switch (currentSongOrder)
		{
			case SongSortOrder.AlphabeticalOrder:
				orderList.Clear();
				for (int i = 0; i < originalSongTransforms.Count; i++)
				{
					// Find insertion to keep List of songs/items in ascending order through Alphabet
					currentSong = (SongInfo)originalSongTransforms[i].GetComponent(typeof(SongInfo));
					string currentSongTitle = currentSong.GetLongTitle();
					bool isInserted = false;
					((SongItem)originalSongTransforms[i].GetComponent(typeof(SongItem))).HideDifficulty();
					((SongItem)originalSongTransforms[i].GetComponent(typeof(SongItem))).SetTags(currentSongOrder);

					// Insertion sort: the song goes before the first entry whose title is equal or
					// greater. With titles B, A, C this gives [0], then [1,0], then [1,0,2]. Ties
					// put the later song first.
					for (int j = 0; j < orderList.Count; j++)
					{
						string compareSongTitle = (((SongInfo)originalSongTransforms[orderList[j]].GetComponent(typeof(SongInfo))).GetLongTitle());
						if ((currentSongTitle.CompareTo(compareSongTitle) <= 0) && !isInserted)
						{
							orderList.Insert(j, i);
							isInserted = true;
						}
					}

					if (!isInserted)
						orderList.Add(i);
				}
				break;
			case SongSortOrder.DifficultyOrder:
				orderList.Clear();
				for (int i = 0; i < originalSongTransforms.Count; i++)
				{
					// Find insertion to keep difficulty in descending order of max diff
					currentSong = (SongInfo)originalSongTransforms[i].GetComponent(typeof(SongInfo));
					int currentMax = currentSong.GetMaxDifficulty();
					StartCoroutine(((SongItem)originalSongTransforms[i].GetComponent(typeof(SongItem))).ShowDifficulty());
					bool isInserted = false;

					for (int j = 0; j < orderList.Count; j++)
					{
						int compareMax = (((SongInfo)originalSongTransforms[orderList[j]].GetComponent(typeof(SongInfo))).GetMaxDifficulty());
						// Descending by max difficulty. The song goes before the first entry that
						// is equal or lower, so ties again put the later song first.
						if ((currentMax >= compareMax) && !isInserted)
						{
							orderList.Insert(j, i);
							isInserted = true;
						}
					}
					if (!isInserted)
						orderList.Add(i);
				}
				break;
			case SongSortOrder.CategoryOrder:
				if (allAvailableCategories.Count > 0)
				{
					orderList.Clear();

					for (int categoryI = 0; categoryI < allAvailableCategories.Count; categoryI++)
					{
						// orderListIndex resets for each category, so each category's songs are
						// inserted at the front of the list. The last category ends up first. A
						// song in several categories goes in with the first listed one it has.
						int orderListIndex = 0;
						for (int songI = 0; songI < originalSongTransforms.Count; songI++)
						{
							currentSong = (SongInfo)originalSongTransforms[songI].GetComponent(typeof(SongInfo));
							bool hasCategory = false;
							((SongItem)originalSongTransforms[songI].GetComponent(typeof(SongItem))).HideDifficulty();
							((SongItem)originalSongTransforms[songI].GetComponent(typeof(SongItem))).SetTags(currentSongOrder);

							for (int category = 0; category < currentSong.categories.Count; category++)
							{
								if (currentSong.categories[category] == allAvailableCategories[categoryI])
									hasCategory = true;
							}

							if (hasCategory && !orderList.Contains(songI))
							{
								orderList.Insert(orderListIndex, songI);
								orderListIndex++;
							}
						}
					}
					// Songs in none of the categories follow at the end.
					for (int songI = 0; songI < originalSongTransforms.Count; songI++)
						if (!orderList.Contains(songI))
							orderList.Add(songI);
				}
				else
					Debug.Log("There are no categories.");
				break;
			case SongSortOrder.PopularityOrder:
				orderList.Clear();
				for (int i = 0; i < originalSongTransforms.Count; i++)
				{
					// Find insertion to keep popularity in ascending order
					currentSong = (SongInfo)originalSongTransforms[i].GetComponent(typeof(SongInfo));
					int currentPopularity = currentSong.popularity;
					StartCoroutine(((SongItem)originalSongTransforms[i].GetComponent(typeof(SongItem))).ShowPopularity());
					bool isInserted = false;

					for (int j = 0; j < orderList.Count; j++)
					{
						int comparePopularity = (((SongInfo)originalSongTransforms[orderList[j]].GetComponent(typeof(SongInfo))).popularity);
						// Ascending by popularity, inserting before the first entry that is equal
						// or greater.
						if ((currentPopularity <= comparePopularity) && !isInserted)
						{
							orderList.Insert(j, i);
							isInserted = true;
						}
					}
					if (!isInserted)
						orderList.Add(i);
				}
				break;
			default:
				// For unsupported orders, orderList keeps whatever order it had before.
				Debug.Log(currentSongOrder + " is currently not supported.");
				break;
		}

		// Re-init selection since shifted (need to handle sample song selection) - hide info since we can't trust currentSelected to be proper right now
		SongSelectGUI.instance.ShowSongInfo(-1); 

		// Brute force assign all songs to new list.
		int i2 = 0;
		// Both lists are refilled together from orderList, so songTransforms and cdTransforms stay
		// index-aligned. This loop reads one orderList entry per original song.
		songTransforms.Clear();
		cdTransforms.Clear();
		for (int i = 0; i < originalSongTransforms.Count; i++)
		{
			int add = orderList[i];
			SongInfo currentSongInfo = (SongInfo)originalSongTransforms[add].GetComponent(typeof(SongInfo));

			// Unlock counts rise here. They were cleared at the start of the method, so each call
			// recounts from zero.
			if (currentSongInfo.IsAnUnlockable()) 
			{
				if (currentSongInfo.IsUnlocked(GlobalVars.playerLevel))
					GlobalVars.songsUnlocked++;
				else
					GlobalVars.songsLocked++;
			}

			if (currentSongInfo.IsSelectable(GlobalVars.playerLevel))
			{
				originalSongTransforms[add].gameObject.SetActive(true);
				originalCdTransforms[add].gameObject.SetActive(true);

				songTransforms.Add(originalSongTransforms[add]);
				cdTransforms.Add(originalCdTransforms[add]);
				((SongItem)songTransforms[i2].GetComponent(typeof(SongItem))).ID = i2;
				i2++;
			}
			else
			{
				originalSongTransforms[add].gameObject.SetActive(false);
				originalCdTransforms[add].gameObject.SetActive(false);
				((SongItem)originalSongTransforms[add].GetComponent(typeof(SongItem))).ID = -1;
			}
		}
		// Re-initialize selectedID with new ordering
		bool foundSelected = false;
		// Restores the selection by unique name. If the song is no longer selectable, the wheel
		// falls back to the first item.
		for (int i = 0; i < songTransforms.Count; i++)
		{
			if (selectedUniqueName == (((SongInfo)songTransforms[i].GetComponent(typeof(SongInfo))).GetUniqueName()) && !foundSelected)
			{
				foundSelected = true;
				selectedID = i;
			}
		}

		if (!foundSelected)
			selectedID = 0;

		// Fix selection so that selectedID is displayed properly, and only gets reloaded if it has changed otherwise...
		if (!SongSelectGUI.instance.redemptionView.IsActive() && !attractBillboardShown)
			SongSelectGUI.instance.ShowSongInfo(HelperMethods.Decrypt(selectedID));

		// -1 differs from every valid wheel index, so the selection counts as changed when the
		// next comparison is made.
		prevSelectedID = -1;
		// Indexes songTransforms at the selection, so at least one song must be selectable at this
		// point.
		StartCoroutine(LoadSelectedSongInfo(HelperMethods.Decrypt(selectedID), (SongInfo)songTransforms[HelperMethods.Decrypt(selectedID)].GetComponent(typeof(SongInfo))));
		GlobalVars.instance.playerSortType = currentSongOrder;
	}

	/// <summary>
	/// Recounts locked and unlocked songs over all original songs, the same way OrderSongWheel
	/// does, but leaves the order unchanged.
	/// </summary>
	public virtual void RefreshUnlockCounts()
	{

		if (GlobalVars.instance != null)
			GlobalVars.instance.ClearUnlockCounts();

		for (int i = 0; i < originalSongTransforms.Count; i++)
		{
			SongInfo currentSongInfo = (SongInfo)originalSongTransforms[i].GetComponent(typeof(SongInfo));

			if (currentSongInfo.IsAnUnlockable()) 
			{
				if (currentSongInfo.IsUnlocked(GlobalVars.playerLevel))
					GlobalVars.songsUnlocked++;
				else
					GlobalVars.songsLocked++;
			}
		}
	}

	public virtual void LoadDifficulties()
	{
		int i = 0;

		// Destroy if difficulties container exists
		if (difficultyContainer != null)
			Destroy(difficultyContainer);

		// Create a new container
		difficultyContainer = new GameObject ("Difficulties");

		// Load difficulties
		difficulties.Clear();
		int proIndex = 0;
		int proDificultySetting = 0;
		// Builds passes until i reaches 30. The check runs only between passes, so the total can
		// go past 30. With 7 difficulties, each pass makes 9 items and stops after 36.
		while(i < 30) // Arbitrary just because EndOfList is false when there's not a song
		{
			// If beginner mode exists, move through normal indexes starting at 1
			// Otherwise start at 0 and wait for a normal difficulty to index at 0
			// This is because beginner and pro mode will always use the first and last index positions respectively
			bool beginnerModeMatched = false;
			// Each pass makes one beginner item from j=0, then resets j to -1 and makes one item
			// per difficulty plus one pro item. That is Count+2 items per pass.
			for (int j = 0; j < song.diffSelections.Count + 1; j++)
			{
				difficulties.Add(null);
				difficulties[difficulties.Count - 1] = ((GameObject)Instantiate(difficultyItem, songPosition, Quaternion.Euler(Vector3.zero))).transform;
				difficulties[difficulties.Count - 1].parent = difficultyContainer.transform;
				var difficultyScript = (DifficultyItem)difficulties[difficulties.Count - 1].GetComponent(typeof(DifficultyItem));

				difficultyScript.ID = i;
				i++;

				// Set default difficulty levels
				if (j < song.diffSelections.Count)
				{
					difficultyScript.difficultySetting = song.diffSelections[j];
					difficultyScript.difficultyDisplay = song.diffDisplays[j];
				}
				else // Pro mode
				{
					difficultyScript.proMode = true;
					// The pro item reuses the last difficulty's setting and display. This branch
					// needs diffSelections to be non-empty.
					difficultyScript.difficultySetting = song.diffSelections[j - 1];
					difficultyScript.difficultyDisplay = song.diffDisplays[j - 1];
					difficultyScript.difficultyCategory = 7;
					difficulties[difficulties.Count - 1].gameObject.name = "Difficulty item: PRO " + difficultyScript.difficultyDisplay;
				}

				// !proMode short-circuits, so diffSelections[j] is never read at j == Count. i has
				// already been advanced, so proIndex holds one past the chosen item's ID.
				if (!difficultyScript.proMode && Notefield.lastDifficulty >= song.diffSelections[j] && song.diffSelections[j] >= proDificultySetting)
				{
					proIndex = i;
					proDificultySetting = song.diffSelections[j];
				}

				// If the first level has been entered, then this must be the beginner mode difficulty item
				// Make sure these are Beginner difficulties
				if (beginnerModeMatched == false)
				{
					difficultyScript.beginnerMode = true;
					difficultyScript.difficultyCategory = 0;
					// The beginner display is three fifths of the first difficulty, floored. For
					// example, 7 becomes 4.
					difficultyScript.difficultyDisplay = Mathf.FloorToInt (difficultyScript.difficultyDisplay * 3 / 5);
					difficulties[difficulties.Count - 1].gameObject.name = "Difficulty item: B" + difficultyScript.difficultyDisplay;
				}
				// Otherwise sort them based on difficulty and thresholds
				else if(!difficultyScript.proMode)
				{
					// Walks the thresholds from the highest down, and the first one met sets
					// category k+1. Categories 1 to Length are normal, 0 is beginner and 7 is pro.
					for (int k = Notefield.instance.difficultyThresholds.Length - 1; k >= 0; k--)
					{
						if (song.diffDisplays[j] >= Notefield.instance.difficultyThresholds[k])
						{
							difficultyScript.difficultyCategory = k + 1;
							difficulties[difficulties.Count - 1].gameObject.name = "Difficulty item: " + difficultyScript.difficultyDisplay;
							break;
						}
					}
				}

				// Set up the gameobject
				Renderer renderer = difficultyScript.bannerImage;
				// Falls back to the test pattern while the song's banner is still missing.
				renderer.material.mainTexture = (song.banner != null) ? song.banner : Assets.instance.testPattern;
				Sprite icon = Assets.instance.difficultySprites[difficultyScript.difficultyCategory];
				difficultyScript.difficultyImage.sprite = icon;
				((TMP_Text)difficultyScript.difficultyNumber).text = difficultyScript.difficultyDisplay.ToString("F0");

				if (difficultyScript.difficultyCategory == 0)
					difficultyScript.difficultyName.text = Notefield.instance.difficultyBeginnerName;
				else if (difficultyScript.difficultyCategory == 7)
					difficultyScript.difficultyName.text = Notefield.instance.difficultyProName;
				else
				{
					// Normal categories start at 1, so the name array is read with an offset of
					// one.
					int index = difficultyScript.difficultyCategory - 1;
					difficultyScript.difficultyName.text = Notefield.instance.difficultyNames[index];
				}

				// Scale the difficulty text
				float scale = Helpers.ScaleMultiple(difficultyScript.difficultyName, 14, BoundsType.Constrain);
				Vector3 nameScale = difficultyScript.difficultyName.transform.localScale;
				nameScale.x = scale;
				difficultyScript.difficultyName.transform.localScale = nameScale;

				if (beginnerModeMatched == false)
				{
					beginnerModeMatched = true;
					// Set to -1 so that after j++ the loop begins the normal difficulties at j=0.
					// This happens only after the beginner item has used j=0.
					j = -1;
				}
			}
		}

		// Selection resets to the first item, which is the first pass's beginner item.
		selectedDifficultyID = 0;
		ShowPanels();
	}
	public virtual void PositionCDs(){
		// cdCount is assigned only here, and UpdateCDs divides by it too.
		cdCount = showCDCountMobile;
		// The on-CD timer restarts whenever the selection changes. UpdateCDs compares it with
		// samplePlayDelay.
		if (HelperMethods.Decrypt(selectedID) != lastcd) {
			timeSpentOnCurrentCD = 0;
			lastcd = HelperMethods.Decrypt(selectedID);
		}
		timeSpentOnCurrentCD += (float)PreciseTime.deltaTime;
	
    	// Each slot's step is the full range divided by the number of visible CDs.
    	Vector3 offset = new Vector3(showCDRange.x / cdCount, showCDRange.y / cdCount, showCDRange.z / cdCount);
    	for (int k = 0; k < cdTransforms.Count; k++) {
    		if (cdTransforms[k] == null)
    			continue;
    		float cdDistance = k - HelperMethods.Decrypt(selectedID);
    		// Wraps the distance to the shorter way round the ring. For example, with 10 CDs,
    		// selected 1 and k=9, the distance is 8 > 5, so it becomes -2 and the CD sits two
    		// slots to the left.
    		if (cdDistance > cdTransforms.Count / 2.0f) cdDistance -= cdTransforms.Count;
    		else if (cdDistance < -cdTransforms.Count / 2.0f) cdDistance += cdTransforms.Count;
		
    		// z uses the absolute distance, so CDs recede on both sides of the selection.
    		Vector3 xOffset = new Vector3(offset.x * cdDistance, offset.y * cdDistance, Mathf.Abs(offset.z * cdDistance));
    		cdTransforms[k].position = CDaxis.position + CDposition;
    		cdTransforms[k].position += xOffset;
    		Quaternion cdRotation = cdTransforms[k].rotation;
    		// Clears the x and y components of the rotation quaternion but keeps its spin about z.
    		cdRotation.x = 0;
    		cdTransforms[k].rotation = cdRotation;
    		cdRotation = cdTransforms[k].rotation;
    		cdRotation.y = 0;
    		cdTransforms[k].rotation = cdRotation;
		
    		// CDs more than half the x range from the centre are deactivated.
    		if (Mathf.Abs((float)xOffset.x) > showCDRange.x / 2) {
	    		if (cdTransforms[k].gameObject.activeSelf)
	    			cdTransforms[k].gameObject.SetActive(false);
    		} else {
	    		if (!cdTransforms[k].gameObject.activeSelf)
	    			cdTransforms[k].gameObject.SetActive(true);
    		}
    	}
    }

    /// <summary>
    /// Per-frame version of PositionCDs. It eases CDs toward their slots, manages their visibility
    /// and spins the selected CD.
    /// </summary>
    public virtual void UpdateCDs(){
    	if (HelperMethods.Decrypt(selectedID) != lastcd) {
			timeSpentOnCurrentCD = 0;
			lastcd = HelperMethods.Decrypt(selectedID);
		}
		timeSpentOnCurrentCD += Time.deltaTime;
		
    	Vector3 offset = new Vector3(showCDRange.x / cdCount, showCDRange.y / cdCount, showCDRange.z / cdCount);
    	for (int k = 0; k < cdTransforms.Count; k++) {
    		if (cdTransforms[k] == null)
    			continue;
    		float cdDistance = k - HelperMethods.Decrypt(selectedID);
    		if (cdDistance > cdTransforms.Count / 2.0f) cdDistance -= cdTransforms.Count;
    		else if (cdDistance < -cdTransforms.Count / 2.0f) cdDistance += cdTransforms.Count;
		
    		Vector3 xOffset = new Vector3(offset.x * cdDistance, offset.y * cdDistance, Mathf.Abs(offset.z * cdDistance));
    		Vector3 desiredPosition = new Vector3();
    		desiredPosition = CDaxis.position + CDposition + xOffset;
    		// The step grows with how many slots the CD is off target. A CD three slots away gets
    		// 12 × timeBetweenSongs, so far CDs catch up quickly. The step never drops below
    		// timeBetweenSongs.
    		float speedUp = Mathf.Abs(cdTransforms[k].position.x - desiredPosition.x) / offset.x;
    		speedUp *= timeBetweenSongs * 4;
    		float maxMoveDelta = Mathf.Max(speedUp, timeBetweenSongs);
    		Vector3 originalPosition = new Vector3();
    		originalPosition = cdTransforms[k].position;
    		cdTransforms[k].position = Vector3.MoveTowards(cdTransforms[k].position, desiredPosition, maxMoveDelta);
    		// Visibility is judged from the position before this frame's move.
    		float distanceBetweenCDAndStart = Mathf.Abs(originalPosition.x - CDaxis.position.x);
    		float distanceCDAndEnd = Mathf.Abs(originalPosition.z - CDaxis.position.z);
    		// Hides a CD past the full x range. A CD is shown again only when it is also within
    		// the z range.
    		if (distanceBetweenCDAndStart > showCDRange.x) {
    			if (cdTransforms[k].gameObject.activeSelf)
	    			cdTransforms[k].gameObject.SetActive(false);
    		} else {
    			//fixes bug where CDs were disappearing as we scrolled from left to right.
    			if (!cdTransforms[k].gameObject.activeSelf && distanceCDAndEnd < showCDRange.z) 
	    			cdTransforms[k].gameObject.SetActive(true);
    		}

    		// The spin list grows lazily to match cdTransforms.
    		if (k >= CDSpinSpeeds.Count) CDSpinSpeeds.Add(0);
    		// First-order smoothing. With a coefficient of 0.9 and a target of 10, the selected CD
    		// goes 0 → 1 → 1.9 …, and the others decay 10 → 9 → 8.1. The selected CD starts to
    		// spin only after samplePlayDelay on it.
    		if (k == HelperMethods.Decrypt(selectedID) && timeSpentOnCurrentCD > samplePlayDelay)
    			CDSpinSpeeds[k] = CDSpinSpeeds[k] * CDSpinIIRCoefficient + CDspinSpeed*(1 - CDSpinIIRCoefficient);
    		else
    			CDSpinSpeeds[k] = CDSpinSpeeds[k] * CDSpinIIRCoefficient;

    		// The rotation is applied per frame, not scaled by frame time.
    		if (!Mathf.Approximately(CDSpinSpeeds[k], 0))
    			cdTransforms[k].Rotate(Vector3.back * CDSpinSpeeds[k]);
    	}
    }

    /// <summary>
    /// Spins the CD once around Y over timeBetweenSongs, one way or the other depending on the
    /// direction. Halfway through, the angle is 180 or -180.
    /// </summary>
    public virtual IEnumerator FlipCD(Transform cdTransform, int thisID, bool flipRight) {
    	float flipDirection = 1.0f;
    	if (!flipRight) flipDirection *= -1;
    	float flipDuration = timeBetweenSongs;
    	float flipStartTime = (float)PreciseTime.time;
    	
    	cdTransform.eulerAngles = cdTransform.eulerAngles.WithY(0);
    	while (PreciseTime.time < flipStartTime + flipDuration) {
    		// Stops early once the selection has moved off this CD, so an older flip doesn't keep
    		// spinning after a newer move.
    		if (thisID != HelperMethods.Decrypt(selectedID)) {
    			//the second time this coroutine is called, we not need to keep flipping.
    			break;
    		}
    		cdTransform.eulerAngles = cdTransform.eulerAngles.WithY(flipDirection * Mathf.Lerp(0, 360, (float)((PreciseTime.time - flipStartTime) / flipDuration)));
    		
    		yield return null;
    	}
    	
    	// Y is always set back to 0 at the end, whether the flip finished or broke off.
    	cdTransform.eulerAngles = cdTransform.eulerAngles.WithY(0);
    }
}

/*
 * Per-frame wheel updates and input handling for the song, difficulty, net-lobby and redemption
 * ticket screens, plus loading song assets, audio previews and prize ticket payout. Shared state
 * ties these together: selectedID (read through HelperMethods.Decrypt), the shared song display
 * object, buttonType, and the controlLock/transitioningState flags that the selection coroutines
 * set while panels hide and waitForSelect elapses. When UpdateSongWheel finds a new selection, it
 * starts LoadSelectedSongInfo, which copies that item into song and resets the preview countdown;
 * AudioPreviews then starts LoadSample and plays the clip. For redemption, LoadTickets builds a
 * recycled 19-item ticket wheel whose values come from SwitchTicket/CreateNewTicket, while
 * AwardPrize and DispenseTicket count the prize down.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class SongSelect : MonoBehaviour {
	/// <summary>
	/// Up and down move the multiplayer selection and back leaves the lobby. Button 9, when credits
	/// are met, leaves for a non-lobby game; while a multiplayer game is queuing it must first be
	/// held for netGameAbandonTime.
	/// </summary>
	public void UpdateNetLobbyInputs() {
    	if (buttonType == button.down) SwitchMultiItemSelection(-1);
    	else if (buttonType == button.up) SwitchMultiItemSelection(1);
    	if (buttonType == button.back) StartCoroutine(BackOutOfNetLobby());
    	else if (InputOptions.instance.neonButtons[9] != 0 && GlobalVars.instance.QueryCreditsMet()) {
    		if (multiGameQueuing) {
	    		if (InputOptions.instance.neonButtonsHeld[9] < GlobalVars.instance.netGameAbandonTime) {
	    			// Hold time modulo 0.25, times 4, gives a 0..1 ramp that restarts every
	    			// quarter second, so the abandon label pulses from red to white; e.g. held
	    			// 0.6s gives 0.1*4 = 0.4.
	    			float colorValue = ((InputOptions.instance.neonButtonsHeld[9] % 0.25f) * 4);
	    			netLobbyAbandon.gameObject.SetActive(true);
	    			netLobbyAbandon.color = Color.Lerp(Color.red, Color.white, colorValue);
	    			// Returning here keeps the player in the lobby until the hold is long enough;
	    			// past that, the hold is turned into an enter press below.
	    			return;
	    		} else {
	    			buttonType = button.enter;
	    		}
	    	}
    		if (buttonType == button.enter) {
    			// Clearing buttonType consumes the press so it isn't handled again next frame.
    			buttonType = button.none;
    			SoundManager.instance.PlaySFX(1, sfxclip.selectitem, 2.50f, 0.6f);
    			// All four conditions must hold to take the local-multiplayer path; otherwise the
    			// single-player path is used.
    			if (GlobalVars.instance.timerSelect != 0 && GlobalVars.netPlayerCom != null && GlobalVars.netGameCom != null && GlobalVars.netGameCom.HasMultipleLocalPlayers(GlobalVars.venueID)) LeaveNetGameForLocalMultiplayerGame();
    			else LeaveNetGameForSinglePlayer();
    		}
        }
	}
	
	/// <summary>
	/// Pausing backs out of the net lobby or difficulty select, so a suspended app does not stay
	/// mid-selection.
	/// </summary>
	public void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) BackOutToSongSelect();
	}

	public void OnDestroy() {
        // Only the live singleton clears the static reference and stops its coroutines; destroying
        // a duplicate leaves the active instance untouched.
        if (instance == this) {
            instance = null;
            StopAllCoroutines();
        }	    
	}

    public void BackOutToSongSelect() {
        if (GlobalVars.playerstate == state.netlobby) StartCoroutine(BackOutOfNetLobby(true));
        if (GlobalVars.playerstate == state.difficultyselect) StartCoroutine(BackOutOfDifficultySelect(true));
    }

	public void LeaveNetGameForSinglePlayer() {
        // Acts only from the net lobby and does nothing elsewhere. forceStartSingleGame is set
        // before the room is left and the state changes, and StartGame runs last.
        if (GlobalVars.playerstate == state.netlobby) {
            forceStartSingleGame = true;
            UNETClient.instance.LeaveRoom();
            GlobalVars.ChangeState(state.singlegame);
            StartCoroutine(StartGame());
        }
	}
	
    public void LeaveNetGameForLocalMultiplayerGame() {
		// Routes through the same single-player path; there is no separate local multiplayer
		// handling here.
		LeaveNetGameForSinglePlayer();
	}

    /// <summary>
    /// Refreshes the multiplayer summary and lobby info when the connection changes, and moves a
    /// player waiting in the net lobby into a single-player game.
    /// </summary>
    public void HandleMultiplayerConnection(bool onServer) {
    	SongSelectGUI.instance.SetMultiplayerSummary();
    	UNETClient.instance.UpdateGameLobbyInfo();
    	if (GlobalVars.playerstate == state.netlobby) LeaveNetGameForSinglePlayer();
    }

    public IEnumerator PlayRedemptionMusic() {
        // The half-second wait matches the fade length, so the redemption track is loaded only
        // after the fade on channel 1 has had its full time.
        SoundManager.instance.FadeOutMusic(1, 0.50f);
        yield return new WaitForSeconds(0.50f);
        SoundManager.instance.LoadMusic(musicclip.redemption);
        StartCoroutine(SoundManager.instance.PlayMusicLoop(1));
    }
	
	/// <summary>
	/// Shows the prize count, slides the prize box in, and starts dispensing every 0.2s. If no
	/// spins remain, it waits for the wheel to stop and for the prize to be paid (or for a real
	/// dispenser to report an error) before quitting redemption.
	/// </summary>
	public IEnumerator AwardPrize() {
		prizeBoxDisplay.text = GlobalVars.instance.redemptionPrizeDue.ToString();
		// Nothing else happens until every song has loaded.
		while(!allSongsLoaded) {
			yield return null;
		}
		// prizeBoxDisplayed keeps the slide-in from replaying if AwardPrize runs again while the
		// box is up; HideRedemptionBox resets it.
		if (!prizeBoxDisplayed) {
			prizeBoxDisplayed = true;
			redemptionPrizeBox.gameObject.SetActive(true);
			redemptionPrizeBox.localPosition = prizeBoxFinalPosition;
			StartCoroutine(Helpers.TweenObject(redemptionPrizeBox, prizeBoxInitialPosition, prizeBoxFinalPosition, 0.2f, this));
			yield return new WaitForSeconds(0.2f);
		}
		prizeBoxTimeStart = PreciseTime.unscaledTime;
		// The IsInvoking check stops a second repeating dispenser from being stacked when
		// AwardPrize runs again before the count reaches zero.
		if (!IsInvoking("DispenseTicket")) InvokeRepeating("DispenseTicket", 0f, 0.2f);
		// With spins still due, the coroutine ends here and quitting is left to a later call.
		if (GlobalVars.redemptionSpinsDue <= 0) {
			while (redemptionSpinning || redemptionSpun) {
				yield return null;
			}
			while(GlobalVars.instance.redemptionPrizeDue > 0) {
				// An error ends the wait only for a real dispenser; in fake processing the loop
				// waits for DispenseTicket to count down to zero.
				if (!GlobalVars.instance.fakeTicketProcessing && GlobalVars.instance.CheckRedemptionError()) {
					break;
				}
				yield return null;
			}
			StartCoroutine(QuitRedemption());
		}
	}
	
	/// <summary>
	/// Called every 0.2s by InvokeRepeating. For a real dispenser, the remaining count is read back
	/// from Redemption.ue_Tickets(0) whenever no error is reported. In fake processing the count
	/// simply drops by one per call, so 3 tickets take three calls, about 0.6s.
	/// </summary>
	public void DispenseTicket() {
		if (!GlobalVars.instance.fakeTicketProcessing) {
			if (!GlobalVars.instance.CheckRedemptionError()) GlobalVars.instance.redemptionPrizeDue = Redemption.ue_Tickets(0);
		} else if (GlobalVars.instance.redemptionPrizeDue > 0) GlobalVars.instance.redemptionPrizeDue--;
		prizeBoxDisplay.text = GlobalVars.instance.redemptionPrizeDue.ToString();
		// At zero the repeat stops and the box slides back out. HideRedemptionBox is scheduled
		// after 0.2s, matching the tween length, so the box is disabled only after it has moved
		// away.
		if (GlobalVars.instance.redemptionPrizeDue == 0) {
			CancelInvoke("DispenseTicket");
			redemptionPrizeBox.localPosition = prizeBoxInitialPosition;
			StartCoroutine(Helpers.TweenObject(redemptionPrizeBox, prizeBoxFinalPosition, prizeBoxInitialPosition, 0.2f, this));
			Invoke("HideRedemptionBox", 0.2f);
		}
	}
	
	public void HideRedemptionBox() {
		redemptionPrizeBox.gameObject.SetActive(false);
		prizeBoxDisplayed = false;
	}
	
	/// <summary>
	/// Fetches banner, CD image and preview sample for one song from AssetLoader and stores each
	/// only when it comes back non-null, then re-lays out the CDs. Does nothing when there is no
	/// AssetLoader.
	/// </summary>
	public void LoadInAssetsImmediate (SongInfo songInfoToLoad, SongItem songItemToLoad, Transform cdTransform) {
		if (AssetLoader.instance != null) {
			string songName = songInfoToLoad.GetUniqueName();
			Texture2D bannerImage = AssetLoader.instance.GetBannerImage(songName, songInfoToLoad.bannerFileName.ToString(), GlobalVars.instance.stereoAudio);
			if (bannerImage != null) {
				songInfoToLoad.banner = bannerImage;
				songItemToLoad.ReplaceBanner();
				// When this is the selected song and videos are off, the video screens are changed
				// once its banner arrives.
				if (songItemToLoad.ID == HelperMethods.Decrypt(selectedID) && !GlobalVars.instance.showVideos) worldScreenController.ChangeVideoScreens();
			}
			Texture2D cdImage = AssetLoader.instance.GetCDImage(songName, songInfoToLoad.cdFileName.ToString(), GlobalVars.instance.stereoAudio);
			if (cdImage != null) SetCDTitle(songInfoToLoad, cdTransform, cdImage);
			// The sample is looked up by the lowercased short title, while banner and CD use the
			// unique name.
			AudioClip sample = AssetLoader.instance.GetSample(songInfoToLoad.shortTitle.ToString().ToLower(), songInfoToLoad.sampleFileName.ToString(), GlobalVars.instance.stereoAudio);
			if (sample != null) songInfoToLoad.sample = sample;
			PositionCDs();
		}
	}

	public void SetCDTitle(SongInfo songInfoForCD, Transform cdTransformToSet, Texture2D newCDTitle) {
		// A null texture keeps the CD's existing title; if it has none either, the default CD
		// image is used. The renderer is enabled in both cases.
		if (newCDTitle != null) songInfoForCD.CDTitle = newCDTitle;
		cdTransformToSet.GetComponent<Renderer>().material.mainTexture = (songInfoForCD.CDTitle != null) ? songInfoForCD.CDTitle : Assets.instance.GetDefaultCDImage();
		cdTransformToSet.GetComponent<Renderer>().enabled = true;
	}

	/// <summary>
	/// Makes sure the selected song's sample, banner and CD are loaded, then copies the sample into
	/// the shared song. The selected ID is captured first so that a selection change during the
	/// wait can be detected.
	/// </summary>
	public IEnumerator LoadSample() {
		if (String.IsNullOrEmpty(song.sampleFileName.ToString())) yield break;
		int l_prevID = HelperMethods.Decrypt(selectedID);
		SongInfo l_prevSongInfo = null;
        if (l_prevID >= 0 && l_prevID < songTransforms.Count) l_prevSongInfo = songTransforms[l_prevID].GetComponent<SongInfo>();
		// Waits on AssetLoader only when one of the three assets is missing; otherwise it goes
		// straight to copying the sample.
		if (l_prevSongInfo != null && (l_prevSongInfo.sample == null || l_prevSongInfo.banner == null || l_prevSongInfo.CDTitle == null)) {
			yield return StartCoroutine(AssetLoader.instance.WaitForSongSelectionDataToLoad(song.shortTitle.ToString().ToLower(), GlobalVars.instance.stereoAudio));
			LoadInAssetsImmediate(l_prevSongInfo, songTransforms[l_prevID].GetComponent<SongItem>(), cdTransforms[l_prevID]);
		}
		// If the player moved to another song during the wait, this result is stale and is dropped
		// instead of overwriting the newer selection.
		if (HelperMethods.Decrypt(selectedID) != l_prevID) yield break;
		if (l_prevSongInfo != null && (song.sample == null || song.sample != l_prevSongInfo.sample)) song.sample = l_prevSongInfo.sample;
		// In drag mode, playback is requested here; AudioPreviews starts it once the countdown
		// ends and the clip is loaded.
		if (InputDragSongs.usingDrag) playSample = true;
	}

	/// <summary>
	/// Runs per frame. It counts songChangeTimeRem down after a selection change, starts the sample
	/// on music channel 1 when requested, and hands back to channel 0 near the sample's end.
	/// </summary>
	public void AudioPreviews () {
        if (songChangeTimeRem > 0) songChangeTimeRem -= (float)PreciseTime.deltaTime;
        else if (songChangeTimeRem <= 0 && playSample && song.sample != null && song.sample.loadState == AudioDataLoadState.Loaded) {
           	playSample = false;
            songChangeTimeRem = 0;
            StartCoroutine(SoundManager.instance.LoadMusic(song.sample, 1));
            StartCoroutine(SoundManager.instance.PlayMusic(1, 0f));
        }
		// Loading starts 0.1s into the countdown and only once per selection, guarded by
		// loadSample; e.g. timeBetweenSongs 1.0 starts it when under 0.9s remains. In drag mode it
		// also waits until the wheel isn't being dragged and initialSongSelected is false.
		if (songChangeTimeRem < timeBetweenSongs-0.1f && !loadSample && (!InputDragSongs.usingDrag || (!InputDragSongs.draggingSongwheel && !initialSongSelected))) {
			loadSample = true;
			StartCoroutine(LoadSample());
        }
        // Two seconds before sampleLength, or on endSampleEarly while channel 1 plays, channel 0
        // resumes; e.g. sampleLength 30 triggers at 28s. playSampleComplete makes this fire once,
        // and it is cleared when channel 1 plays earlier in the sample.
        if ((SoundManager.instance.musicPlayer[1].clip != null && SoundManager.instance.musicPlayer[1].time >= song.sampleLength-2 && !playSampleComplete) || (endSampleEarly && SoundManager.instance.musicPlayer[1].isPlaying)) {
            playSampleComplete = true;
            endSampleEarly = false;
            StartCoroutine(SoundManager.instance.PlayMusic(0, 0f, true, true, true));
        }
        else if (SoundManager.instance.musicPlayer[1].clip != null && SoundManager.instance.musicPlayer[1].isPlaying && SoundManager.instance.musicPlayer[1].time < song.sampleLength - 2) playSampleComplete = false;
	}
	
	/// <summary>
	/// Copies the newly selected SongInfo into the shared song display object. loadSongInfo is set
	/// at once so that UpdateSongWheel does not restart this coroutine every frame, and copying
	/// waits until the item is preloaded.
	/// </summary>
	public IEnumerator LoadSelectedSongInfo(int index, SongInfo newSelected) {
		loadSongInfo = true;
		selectedSong = songTransforms[index];
		selectedSongInfo = newSelected;
		while (!newSelected.preloaded) yield return null;
        song.banner = newSelected.banner;
        song.sample = newSelected.sample;
		song.levelLock = newSelected.levelLock;
		// The lists are cleared and refilled element by element, so song keeps its own list
		// objects instead of sharing the selected item's.
		song.unlockConditions.Clear();
		for (int i = 0; i < newSelected.unlockConditions.Count; i++) song.unlockConditions.Add(newSelected.unlockConditions[i]);
		song.unlockGoals.Clear();
		for (int i = 0; i < newSelected.unlockGoals.Count; i++) song.unlockGoals.Add(newSelected.unlockGoals[i]);
		newSelected.selected = true;
		song.bpm = newSelected.bpm;
		song.credits = newSelected.credits;
		song.cachedCredits = newSelected.cachedCredits;
		song.requiresGold = HelperMethods.Decrypt(newSelected.requiresGold);
		// Setting Length to 0 and then appending rewrites the text builder in place.
		song.shortTitle.Length = 0; song.shortTitle.Append(newSelected.shortTitle.ToString());
        // Resetting the countdown and loadSample restarts the preview timing in AudioPreviews for
        // the new song.
        songChangeTimeRem = timeBetweenSongs;
        loadSample = false;
		song.sampleFileName.Length = 0; song.sampleFileName.Append(newSelected.sampleFileName.ToString());
		song.bio.Length = 0; song.bio.Append(newSelected.bio.ToString());
		song.sampleLength = newSelected.sampleLength;
		song.highScoreName = newSelected.highScoreName;
		song.highScore = newSelected.highScore;
		song.highScorePercent = newSelected.highScorePercent;
		song.highProScore = newSelected.highProScore;
		// The GUI is shown only once enough songs are loaded, and only if it is hidden.
		if (EnoughSongsLoaded() && !guiSongView.gameObject.activeSelf) SongSelectGUI.instance.ShowGUI();
        SongSelectGUI.instance.ShowHighScores(0.6f);
	}

	/// <summary>
	/// Per-frame song wheel update: reads inputs unless locked, wraps selectedID, and refreshes
	/// lobby player counts when flagged. It then eases the selected banner toward songPosition and
	/// lays out, shows or hides the banners around it.
	/// </summary>
	public void UpdateSongWheel() {
		if (!controlLock) UpdateSongSelectInputs();
		// Wraps the selection: one past the last index becomes 0, and below 0 becomes the last
		// index.
		if (HelperMethods.Decrypt(selectedID) > songTransforms.Count-1) selectedID = 0;
		else if (HelperMethods.Decrypt(selectedID) < 0) selectedID = songTransforms.Count-1;
		int realNumberFromCenter = wheelTopItem-itemSelected;
		for (int i = 0;i < songTransforms.Count; i++) {
			if (songTransforms[i] == null) continue;
			SongItem songItem = (SongItem)songTransforms[i].GetComponent(typeof(SongItem));
			SongInfo songInfo = (SongInfo)songTransforms[i].GetComponent(typeof(SongInfo));
			int itemID = songItem.ID;
			if (updateSongItemMulti) {
				int numPlayers = 0;
				for (int j = 0; j < UNETClient.instance.gameLobbyNamesSortedByNumPlayers.Count; j++) {
					netLobbyHelper.Length = 0; netLobbyHelper.Append(UNETClient.instance.gameLobbyNamesSortedByNumPlayers[j]);
					// Each lobby name is cut at "***" and the text before it is compared with the
					// song's short title. With no "***", IndexOf returns -1, Max turns that into
					// 0, and the compared text is empty.
					int index = UNETClient.instance.gameLobbyNamesSortedByNumPlayers[j].IndexOf("***");
					netLobbyHelper.Length = Mathf.Max(index, 0);
					if (netLobbyHelper.ToString() == songInfo.shortTitle.ToString()) {
						numPlayers = UNETClient.instance.gameLobbyNamesAndNumPlayers[UNETClient.instance.gameLobbyNamesSortedByNumPlayers[j]];
						// Only the value modulo 10000 is shown; e.g. 30002 becomes 2.
						numPlayers %= 10000;
						break;
					}
				}
				songItem.ShowMulti(numPlayers);
			}
			if (itemID == HelperMethods.Decrypt(selectedID)) {
				if (!loadSongInfo) StartCoroutine(LoadSelectedSongInfo(i, songInfo));
				// The selected item moves songSwitchTime*deltaTime of its remaining gap to
				// songPosition each frame; e.g. y 10, target 0, songSwitchTime 5, deltaTime 0.02
				// moves it to 9.
				double songMove = songTransforms[i].position.y+(-(songTransforms[i].position.y-songPosition.y)*songSwitchTime*PreciseTime.deltaTime);
				songTransforms[i].position = new Vector3(songTransforms[i].position.x, (float)songMove, songTransforms[i].position.z);
			} else songInfo.selected = false;
		}
		// A lobby-count refresh runs for a single frame per request.
		updateSongItemMulti = false;
		// Banners are shown or hidden only on frames where the selection changed.
		bool active = (prevSelectedID != HelperMethods.Decrypt(selectedID));
		// Walks offsets from realNumberFromCenter across Count+5 steps and maps each to a song
		// index by adding the selection and wrapping; e.g. with 10 songs, selection 8 and offset
		// 15 give 23, then 13, then 3.
		for(int i = realNumberFromCenter; i < (songTransforms.Count+realNumberFromCenter+5); i++) {
			int forID = HelperMethods.Decrypt(selectedID)+i;
			while (forID < 0) forID += songTransforms.Count;
			for (; forID > songTransforms.Count-1; forID -= songTransforms.Count) {
			}
			// Offsets inside viewableBanners are placed at the selected banner's position plus
			// offset*bannerSpace; items outside that range are deactivated.
			if (i >= viewableBanners.x && i <= viewableBanners.y) {
 				if (songTransforms[forID] != null) {
					if (!((SongItem)songTransforms[forID].GetComponent(typeof(SongItem))).selected) {
						songTransforms[forID].position = selectedSong.position;
						float songMove = songTransforms[forID].position.y+(i*bannerSpace);
						songTransforms[forID].position = new Vector3(songTransforms[forID].position.x, songMove, songTransforms[forID].position.z);
					}
					if (!songTransforms[forID].gameObject.activeSelf) {
						if (active) songTransforms[forID].gameObject.SetActive(true);
					}
				}
			} else {
				if (songTransforms[forID] != null && songTransforms[forID].gameObject.activeSelf) {
					if (active) songTransforms[forID].gameObject.SetActive(false);
				}
			}
		}
		prevSelectedID = HelperMethods.Decrypt(selectedID);
	}
	
	/// <summary>
	/// Follows the song wheel's pattern but with no visibility window: every difficulty is
	/// positioned relative to the selected one, and the selected song banner is eased along with
	/// it.
	/// </summary>
	public void UpdateDifficultyWheel() {
		if (!controlLock) UpdateDifficultySelectInputs();
		if (selectedDifficultyID > difficulties.Count-1) selectedDifficultyID = 0;
		else if (selectedDifficultyID < 0) selectedDifficultyID = difficulties.Count-1;
		int realNumberFromCenter = wheelTopItem-itemSelected;
		for (int i = 0; i < difficulties.Count; i++) {
			if (difficulties[i] == null) continue;
			DifficultyItem difficultyItem = (DifficultyItem)difficulties[i].GetComponent(typeof(DifficultyItem));
			int itemID = difficultyItem.ID;
			if (itemID == selectedDifficultyID) {
				difficultyItem.selected = true;
				selectedDifficulty = difficulties[i];
				double songMove = selectedSong.position.y+(-(selectedSong.position.y-songPosition.y)*songSwitchTime*PreciseTime.deltaTime);
				selectedSong.position = new Vector3(selectedSong.position.x, (float)songMove, selectedSong.position.z);
				double difficultyMove = selectedDifficulty.localPosition.y+(-(selectedDifficulty.localPosition.y-songPosition.y)*songSwitchTime*PreciseTime.deltaTime);
				selectedDifficulty.localPosition = new Vector3(selectedDifficulty.localPosition.x, (float)difficultyMove, selectedDifficulty.localPosition.z);
				// Each change of the highlighted difficulty cancels and re-queues SelectDifficulty
				// one second later, so it fires only after the highlight has rested for a full
				// second.
				if (itemID != lastDifficultyID) {
					CancelInvoke("SelectDifficulty");
					Invoke("SelectDifficulty",1f);
					lastDifficultyID = itemID;
				}
			} else difficultyItem.selected = false;
		}
		// The offsets span exactly Count steps, so after wrapping each difficulty is positioned
		// once per frame.
		for(int i = realNumberFromCenter; i < (difficulties.Count+realNumberFromCenter); i++) {
			int forID = selectedDifficultyID+i;
			while (forID < 0) forID += difficulties.Count;
			for (; forID > difficulties.Count-1; forID -= difficulties.Count) {
			}
			if (difficulties[forID] != null) {
				difficulties[forID].localPosition = selectedDifficulty.localPosition;
				float difficultyMove = difficulties[forID].localPosition.y+(i*bannerSpace);
				difficulties[forID].localPosition = new Vector3(difficulties[forID].localPosition.x, difficultyMove, difficulties[forID].localPosition.z);
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the 19-ticket wheel, destroying any previous container first. selectedTicketID
	/// starts at -floor(19/2)-1 = -10, so the 19 SwitchTicket calls create IDs 0 to 18 and leave
	/// selectedTicketID at 9, the middle ticket.
	/// </summary>
	public void LoadTickets() {
		if (ticketContainer != null) Destroy(ticketContainer);
		ticketContainer = new GameObject("Tickets");
		tickets = new GameObject[19];
		selectedTicketID = -Mathf.FloorToInt((tickets.Length/2))-1;
		selectedTicketIndex = 0;
		for (int i = 0; i < tickets.Length; i++) {
			tickets[i] = (GameObject)Instantiate(ticketItem, songPosition, Quaternion.identity);
			tickets[i].name = "Ticket #"+i;
			tickets[i].transform.parent = ticketContainer.transform;
			SwitchTicket();
		}
	}
	
	public void SwitchTicket() {
		// nextTicketID is computed before the selection advances: selection 9 gives 19, and the
		// selection becomes 10. ID 19 goes into slot 19-19 = 0, reusing the ticket farthest
		// behind, so the IDs present stay within nine of the selection.
		nextTicketID = Mathf.FloorToInt((tickets.Length/2))+1+selectedTicketID;
		selectedTicketID++; selectedTicketIndex = selectedTicketID;
		while (selectedTicketIndex >= tickets.Length) selectedTicketIndex -= tickets.Length;
		CreateNewTicket();
		if (redemptionSpinning || redemptionSpun) SoundManager.instance.PlaySFX(1, sfxclip.prizewheel, 0.5f, 0.3f);
	}
	
	/// <summary>
	/// Gives a value and category to the slot for nextTicketID (the ID wrapped to the array
	/// length), then advances nextTicketID.
	/// </summary>
	public void CreateNewTicket() {
		int validNextTicketID = nextTicketID;
		while (validNextTicketID > tickets.Length-1) validNextTicketID -= tickets.Length;
		TicketItem ticket = (TicketItem)tickets[validNextTicketID].GetComponent(typeof(TicketItem));
		ticket.ID = nextTicketID;
		// IDs 4 to 14 get fixed values that rise toward ID 9, using distance = 5 - |ID-9|. ID 9
		// gives 5, the jackpot with category 6. ID 7 gives 3, which is amount index 3 times
		// redemptionMult, category 4. IDs 4 and 14 give 0, category 1.
		if (nextTicketID >= 4 && nextTicketID <= 14) {
			int distance = 5 - Math.Abs(nextTicketID - 9);
			if (distance == 5) {
				ticket.ticketValue = (int)GlobalVars.instance.redemptionJackpot;
				ticket.ticketCategory = 6;
			} else {
				ticket.ticketValue = (int)(GlobalVars.instance.redemptionAmounts[distance] * GlobalVars.instance.redemptionMult);
				ticket.ticketCategory = (distance + 1);
			}
        } else {
			// Other IDs are random. A roll in 0..1 is the jackpot if it is at most
			// redemptionChances[5]; otherwise chances are added from the highest amount index
			// down, and the first running total that reaches the roll picks that tier, with index
			// 0 as fallback. E.g. jackpot chance 0.01 and top-tier chance 0.04: a roll of 0.03
			// gives the top tier.
			float chanceNumber = UnityEngine.Random.Range(0.0f, 10000.0f);
			chanceNumber /= 10000;
			if (chanceNumber <= GlobalVars.instance.redemptionChances[5]) {
				ticket.ticketValue = (int)GlobalVars.instance.redemptionJackpot;
				ticket.ticketCategory = 6;
			} else {
				float chancePosition = GlobalVars.instance.redemptionChances[5];
				ticket.ticketValue = (int)(GlobalVars.instance.redemptionAmounts[0] * GlobalVars.instance.redemptionMult);
				ticket.ticketCategory = 1;
				for (int i = GlobalVars.instance.redemptionAmounts.Length-1; i > 0; i--) {
					chancePosition += GlobalVars.instance.redemptionChances[i];
					if (chanceNumber <= chancePosition) {
						ticket.ticketValue = (int)(GlobalVars.instance.redemptionAmounts[i] * GlobalVars.instance.redemptionMult);
						ticket.ticketCategory = (i+1);
						break;
					}
				}
			}
		}
		// Start is called directly each time the ticket object is reused, after its new value is
		// set.
		ticket.Start();
		nextTicketID++;
	}
	
	/// <summary>
	/// Per-frame ticket wheel update: eases the selected ticket toward songPosition, places every
	/// other ticket relative to it, and schedules an automatic press.
	/// </summary>
	public void UpdateTicketWheel() {
    	TicketItem[] ticketItem = new TicketItem[tickets.Length];  
		if (!controlLock) UpdateRedemptionInputs();     
    	ticketItem[selectedTicketIndex] = (TicketItem)tickets[selectedTicketIndex].GetComponent(typeof(TicketItem));
		ticketItem[selectedTicketIndex].selected = true;
		selectedTicket = tickets[selectedTicketIndex];
		double ticketMove = selectedTicket.transform.position.y+(-(selectedTicket.transform.position.y-songPosition.y)*songSwitchTime*PreciseTime.deltaTime);
		selectedTicket.transform.position = new Vector3(selectedTicket.transform.position.x, (float)ticketMove, selectedTicket.transform.position.z);
		for (int i = 0; i < tickets.Length; i++) {
			if (i == selectedTicketIndex) continue;
			ticketItem[i] = (TicketItem)tickets[i].GetComponent(typeof(TicketItem));
			int itemID = ticketItem[i].ID;
			if (itemID == selectedTicketID) continue;
			ticketItem[i].selected = false;
			if (selectedTicket == null) continue;
			tickets[i].transform.position = selectedTicket.transform.position;
			int distance = itemID-selectedTicketID;
			// The offset is subtracted, so higher IDs sit below the selected ticket; a distance of
			// 2 puts it two bannerSpace units lower.
			float ticketMove2 = tickets[i].transform.localPosition.y-(distance*bannerSpace);
			tickets[i].transform.localPosition = new Vector3(tickets[i].transform.localPosition.x, ticketMove2, tickets[i].transform.localPosition.z);
		}
		// When no spin has happened and spins are due, AutoPressEnter is queued once for 10s.
		// While spinning, another is queued every frame; the first one to fire cancels them all
		// with CancelInvoke.
		if ((!IsInvoking("AutoPressEnter") && !redemptionSpun && GlobalVars.redemptionSpinsDue > 0) || redemptionSpinning) Invoke("AutoPressEnter",10f);
	}
	
	/// <summary>
	/// Acts for the player after ten seconds without input: stops a spinning wheel, or starts one
	/// if spins are due. Outside redemption it does nothing.
	/// </summary>
	public void AutoPressEnter() {
      CancelInvoke("AutoPressEnter");
      if (GlobalVars.playerstate != state.redemption) return;
      if (!redemptionSpun && redemptionSpinning) StopRedemptionWheel();
      else if (!redemptionSpun && GlobalVars.redemptionSpinsDue > 0) StartCoroutine(StartRedemptionWheel());
	}

	public void LoadNextLevel() {
		return;
	}
	
	/// <summary>
	/// creditEntered is set only once; later calls return early.
	/// </summary>
	public void CreditEnteredStartTimer() {
		if (creditEntered) return;
		creditEntered = true;
	}

	/// <summary>
	/// Once controls unlock, forces a selection: immediately in song select, never in redemption,
	/// and in other states after any pending net game wait. That wait lasts while on a server with
	/// a net game, while transitioning, and while timeUntilMultiGame is above
	/// -forceFailedNetgameAfter; with a value of 5, it lasts until the timer drops to -5.
	/// </summary>
	public IEnumerator EndTimer() {
    	while(controlLock) yield return null;
    	if (GlobalVars.playerstate == state.songselect) forceSelect = true;
    	else if (GlobalVars.playerstate != state.redemption) {
    		while (GlobalVars.onServer && GlobalVars.netGameCom != null && (transitioningState && timeUntilMultiGame > -GlobalVars.instance.forceFailedNetgameAfter)) yield return null; 
    		forceSelect = true;
    	}
	}

	public void OnHitChangeSongWheelOrder() {
		// Ignored while controls are locked or a loading screen is up.
		if (!controlLock && !GlobalVars.loadingScreenShowing) StartCoroutine(ChangeSongWheelOrder());
	}
	
	public IEnumerator ChangeSongWheelOrder() {
		// The reorder happens first; controls stay locked while the panels hide and waitForSelect
		// elapses, then are restored.
		OrderSongWheel(false, true);
    	controlLock = true;
		transitioningState = true;
		if (InputDragSongs.usingDrag && InputDragSongs.instance != null) InputDragSongs.instance.StopWheel();
		SoundManager.instance.PlaySFX(1, sfxclip.selectitem, 2.50f, 0.6f);
		HidePanels(-1);
		yield return waitForSelect;
		ShowPanels();
		transitioningState = false;
		controlLock = false;
	}

	public void UpdateSongSelectInputs() {
		if (controlLock || GlobalVars.loadingScreenShowing) return;
		if (GlobalVars.instance.disableControlsUntilPaid && !GlobalVars.instance.QueryCreditsMet() && !inAttractMode) return;
	    // Pressing both arrows first undoes the single-arrow step just taken (a down press is
	    // reversed by SwitchSong(false), and vice versa), then reorders the wheel.
	    if (buttonType == button.botharrows) {
	    	if (lastButtonType == button.down) SwitchSong(false);
	    	else if (lastButtonType == button.up) SwitchSong(true);
	    	StartCoroutine(ChangeSongWheelOrder());
	    	lastButtonType = button.botharrows;
		} else if (buttonType == button.down) {
			SwitchSong(true);
			lastButtonType = button.down;
		} else if (buttonType == button.up) {
			SwitchSong(false);
			lastButtonType = button.up;
    	} else if ((buttonType == button.enter || forceSelect) && GlobalVars.instance.QueryCreditsMet()) {
    		forceSelect = false;
    		buttonType = button.none;
    		if (GlobalVars.machineInactive && !attractQueueAutoplay && !GlobalVars.autoplay) return;
    		StartCoroutine(AttemptSelectSong());
    		lastButtonType = button.enter;
		} else if (buttonType == button.back) lastButtonType = button.back;
		else lastButtonType = button.none;
	}
	
	/// <summary>
	/// Leaves difficulty select after the selection delay. It starts a single-player game when
	/// offline, autoplaying, or once the net game wait has passed -forceFailedNetgameAfter,
	/// reconnecting to the game server in that last case; otherwise, from difficulty select, it
	/// moves to the net lobby.
	/// </summary>
	public IEnumerator AttemptSelectDifficulty() {
    	controlLock = true;
		transitioningState = true;
		if (InputDragSongs.usingDrag && InputDragSongs.instance != null) InputDragSongs.instance.StopWheel();
		SoundManager.instance.PlaySFX(1, sfxclip.selectitem, 2.50f, 0.6f);
		HidePanels(-1);
		yield return waitForSelect;
		if(difficultyContainer != null) difficultyContainer.SetActive(false);
		if (!GlobalVars.onServer || GlobalVars.autoplay || timeUntilMultiGame <= -GlobalVars.instance.forceFailedNetgameAfter) {
			GlobalVars.ChangeState(state.singlegame);
			if (timeUntilMultiGame <= -GlobalVars.instance.forceFailedNetgameAfter) UNETClient.instance.ReconnectToGameServer();
			StartCoroutine(StartGame());
		} else if (GlobalVars.playerstate == state.difficultyselect) {
		    GlobalVars.ChangeState(state.netlobby);
			StartCoroutine(ResetMultiItemPosition());
		}
		transitioningState = false;
		// Controls stay locked when a single game is starting and unlock otherwise.
		controlLock = (GlobalVars.playerstate == state.singlegame);
	}	
	
	/// <summary>
	/// Selects the current song, optionally switching first to the song of the first listed net
	/// lobby, then runs SelectSong and joins or creates the matching room.
	/// </summary>
	public IEnumerator AttemptSelectSong() {
    	controlLock = true;
		transitioningState = true;
        timeUntilMultiGame = 0;
		if (InputDragSongs.usingDrag && InputDragSongs.instance != null) InputDragSongs.instance.StopWheel();
		SoundManager.instance.PlaySFX(1, sfxclip.selectitem, 2.50f, 0.6f);
		HidePanels(-1);
		Coroutine creditRefresh = null;
		// A logged-in player's credits are refreshed in parallel with waitForSelect when online;
		// when offline, that player is logged out instead.
		if (HelperMethods.Decrypt(GlobalVars.playerLogin)) { if (GlobalVars.online) creditRefresh = StartCoroutine(InGameCredits.GetCredits(this)); else GlobalVars.instance.Logout(true); }
        yield return waitForSelect;
		if (creditRefresh != null && HelperMethods.Decrypt(GlobalVars.playerLogin)) yield return creditRefresh;
        // With button 9 at exactly 1, on a server with active lobbies, the first entry in
        // gameLobbyNamesSortedByNumPlayers is used. Its text before "***" must match a song title
        // that is affordable and selectable at playerLevel; without a match, selectedID is left
        // unchanged.
        if (GlobalVars.onServer && GlobalVars.playerstate == state.songselect && UNETClient.instance.HasActiveGameLobbies() && InputOptions.instance.neonButtons[9] == 1) {
    	    string[] breakItem = new string[1];
    	    breakItem[0] = "***";
    	    string[] gamenameData = UNETClient.instance.gameLobbyNamesSortedByNumPlayers[0].Split(breakItem, StringSplitOptions.None);
            for (int i = 0; i < songTransforms.Count; i++) {
                Transform songobject = songTransforms[i];
                SongInfo songinfo = (SongInfo)songobject.GetComponent(typeof(SongInfo));
                if (gamenameData[0] == songinfo.shortTitle.ToString() && InGameCredits.HasEnoughCredits(songinfo.GetCreditsRequired(), HelperMethods.Decrypt(songinfo.requiresGold), HelperMethods.Decrypt(GlobalVars.playerLogin)) && songinfo.IsSelectable(GlobalVars.playerLevel)) {
                    selectedID = ((SongItem)songobject.GetComponent(typeof(SongItem))).ID;
                    break;
                }
            }
            // Clearing loadSongInfo and the countdown lets UpdateSongWheel reload song info for
            // the new ID. The loop waits for that and for preloading, then one more frame.
            loadSongInfo = false;
            songChangeTimeRem = 0;
            while (!loadSongInfo || !selectedSongInfo.preloaded) yield return null;
            yield return null;
        }
       	// SelectSong runs while the room join is requested, and is awaited only afterwards.
       	Coroutine selectSong = StartCoroutine(SelectSong());
        if (!attractQueueAutoplay && GlobalVars.onServer) {
        	MultiItemReset();
        	UNETClient.instance.JoinOrCreateRoom(song.shortTitle.ToString());
        }
		yield return selectSong;
		transitioningState = false;
		controlLock = false;
		// The timer increments only in paid, non-attract play.
		if (!GlobalVars.instance.freePlay && !inAttractMode) GlobalVars.instance.IncrementTimer();
	}
}

/*
 * Runs the song-select screen as a state machine keyed on GlobalVars.playerstate. Each frame,
 * Update spins the world and reads input while controlLock is clear. It then drives the wheel for
 * the current state, and once playSong is set and the fader is fully dark it loads the gameplay
 * scene. Coroutines such as StartGame, QuitRedemption and the BackOut methods first set
 * controlLock and transitioningState, then move and tween panels, switch state and release the
 * lock at the end. The redemption wheel starts and stops on enter presses and counts the won
 * tickets into the prize. High scores round-trip through a text file as title lines followed by
 * separator-prefixed score lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityScript.Lang;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class SongSelect : MonoBehaviour {

	/// <summary>
	/// Copies the highlighted DifficultyItem's settings into the static Notefield fields and
	/// GlobalVars, then announces them to net players. Returns false, changing nothing, when no
	/// difficulty is highlighted or it has no DifficultyItem. The category is derived only after
	/// playerDifficulty has been assigned.
	/// </summary>
	public virtual bool SelectDifficulty() {
		
		if(selectedDifficulty == null){
			return false;
		}
		DifficultyItem item = (DifficultyItem)selectedDifficulty.GetComponent(typeof(DifficultyItem));
		if(item == null){
			return false;
		}
		Notefield.lastDifficulty = item.difficultySetting;
		Notefield.currentDifficulty = item.difficultySetting;
		Notefield.currentDifficultyDisplayed = item.difficultyDisplay;
		Notefield.beginnerMode = item.beginnerMode;
		Notefield.proMode = item.proMode;
		
		//Set playerDifficulty for sending to net games
		GlobalVars.playerDifficulty = Notefield.currentDifficultyDisplayed;
		GlobalVars.playerDifficultyCategory = GlobalVars.GetDifficultyCategory();
		GlobalVars.SendNetplayerInfo();

		return true;
	}

	public virtual void UpdateDifficultySelectInputs(){
		// With credits short and not in attract mode, every call starts another back-out. The else
		// branch is reached when credits are met or attract mode is on.
		if(GlobalVars.instance.QueryCreditsMet() == false && !inAttractMode){
			StartCoroutine(BackOutOfDifficultySelect());
		}else{
			if (buttonType == button.down){
				SwitchSong(true);
			}else if (buttonType == button.up){
				SwitchSong(false);
			}else if (buttonType == button.back){
				StartCoroutine(BackOutOfDifficultySelect());
			}else if (buttonType == button.enter || forceSelect){
				// Only matters in attract mode with credits unmet: the select is then ignored, and
				// forceSelect stays set for a later frame.
				if (GlobalVars.instance.QueryCreditsMet() == true){
					forceSelect = false;
                    buttonType = button.none;

                    // forceSelect and buttonType are already cleared here, so on an inactive
                    // machine without autoplay the select press is dropped, not deferred.
                    if (GlobalVars.machineInactive && !attractQueueAutoplay && !GlobalVars.autoplay)
                        return;

					if (SelectDifficulty() == false){
						Debug.Log("SongSelect | UpdateDifficultySelectInputs() | SelectDifficulty() failed. Backing out of difficulty select.");

						StartCoroutine(BackOutOfDifficultySelect());
						
						controlLock = false;
					}else{
						StartCoroutine(AttemptSelectDifficulty());
					}
				}
			}
		}
	}

	/// <summary>
	/// Waits until the multiplayer item container exists, then in the net lobby snaps it to y = 0
	/// and shows the panels. RMIPreset lets only the earliest waiting call survive. For example,
	/// the first call raises the counter to 1 and waits; a second call raises it to 2, sees it is
	/// above 1, lowers it back to 1 and exits.
	/// </summary>
	public virtual IEnumerator ResetMultiItemPosition(){
		RMIPreset += 1;

		while (multiplayerItemContainer == null){
			if (RMIPreset > 1){
				RMIPreset -= 1;
				yield break;
			}
			yield return null;
		}

		// Reached only once the container exists; clearing the counter lets a later call wait
		// again.
		RMIPreset = 0;

		if (multiplayerItemContainer == null)
			yield break;

		if (GlobalVars.playerstate == state.netlobby){
			Vector3 mPos = multiplayerItemContainer.transform.position;
			mPos.y = 0;
			multiplayerItemContainer.transform.position = mPos;

			ShowPanels();
		}
	}

	/// <summary>
	/// Any enter press cancels the pending AutoPressEnter invoke. After that, the first enter
	/// starts the wheel, the next stops it, and presses after the spin are ignored.
	/// </summary>
	public virtual void UpdateRedemptionInputs(){
		if (buttonType == button.enter){
			CancelInvoke("AutoPressEnter");
		}

		if (redemptionSpun == true){
			return;
		}else if (redemptionSpinning == false){
			if (buttonType == button.enter){
				StartCoroutine(StartRedemptionWheel());
			}
		}else if (redemptionSpinning == true){
			if (buttonType == button.enter){
				StopRedemptionWheel();
			}
		}
	}

	public virtual void StopRedemptionWheel(){
		// Controls stay locked from here until QuitRedemption finishes.
		controlLock = true;
		redemptionSpinning = false;
		redemptionSpun = true;
		// The wheel stops on the ticket shown; TicketWindDown counts its value out.
		CancelInvoke("SwitchTicket");
		selectedTicket = tickets[selectedTicketIndex];
		GlobalVars.currentTicketValue = ((TicketItem)selectedTicket.GetComponent(typeof(TicketItem))).ticketValue;
		StartCoroutine(SongSelectGUI.instance.SpinReady());
		StartCoroutine(TicketWindDown());
	}

	/// <summary>
	/// Advances the ticket highlight every 0.08 s and uses up one due spin. Cancelling first keeps
	/// a second start from stacking two repeating invokes.
	/// </summary>
	public virtual IEnumerator StartRedemptionWheel(){
		controlLock = true;

		CancelInvoke("SwitchTicket");
		InvokeRepeating("SwitchTicket", 0.01f, 0.08f);

		GlobalVars.redemptionSpinsDue -= 1;
		redemptionSpinning = true;

		// Input stays locked for 0.2 s, so a stop press cannot land right after the start press.
		yield return new WaitForSeconds(0.2f);

		controlLock = false;

	}

	/// <summary>
	/// Starts UpTickInterval after 0.1 s and polls each frame until that routine has drained
	/// currentTicketValue to 0. It then holds the result on screen for 2.5 s before leaving
	/// redemption and adding the redemption credits.
	/// </summary>
	public virtual IEnumerator TicketWindDown(){

		yield return new WaitForSeconds(0.1f);

		InvokeRepeating("UpTickInterval", 0.01f, 0.01f);

		while(GlobalVars.currentTicketValue != 0){
			yield return null;
		}

		yield return new WaitForSeconds(2.5f);

		StartCoroutine(QuitRedemption());
		StartCoroutine(InGameCredits.StartAddRedemptionCredits());

	}

	// Every 0.01 s from TicketWindDown: the won value moves into the prize due one ticket a call, so
	// the prize box counts up while currentTicketValue counts down. At zero the tickets go to the
	// dispenser (unless faked) and the prize sound plays, the jackpot sound for category 6.
	public virtual void UpTickInterval(){
		if (GlobalVars.currentTicketValue > 0){
			GlobalVars.currentTicketValue--;
			GlobalVars.instance.redemptionPrizeDue++;
			prizeBoxDisplay.text = GlobalVars.instance.redemptionPrizeDue.ToString();
			return;
		}
		CancelInvoke("UpTickInterval");
		TicketItem wonTicket = (TicketItem)selectedTicket.GetComponent(typeof(TicketItem));
		// currentTicketValue is 0 by now, so the payout is read back from the won ticket's own
		// value.
		if (!GlobalVars.instance.fakeTicketProcessing) Redemption.ue_Tickets(wonTicket.ticketValue);
		SoundManager.instance.PlaySFX(1, (wonTicket.ticketCategory == 6) ? sfxclip.jackpotwin : sfxclip.prizewin, 1, 0.4f);
	}

	/// <summary>
	/// Leaves the redemption screen and returns to song select. After each 1 s wait it stops if the
	/// static instance has been cleared.
	/// </summary>
	public virtual IEnumerator QuitRedemption(){
		StartCoroutine(SoundManager.instance.PlayMusic(0, 0f, true, true, true, false));
		
		//Cancel invoke repeats..
		CancelInvoke("AutoPressEnter");

		yield return new WaitForSeconds(1f);

		if (instance == null){
			yield break;
		}

		HidePanels(1);

		//Reset some GUI positions..
		guiOtherInfo.localPosition = guiOtherInfoInitialPosition;
		// Positions are reset first so that the outgoing 1200-unit tweens start from the known
		// layout.
		guiSongView.localPosition = guiSongviewInitialPosition;

		// Get original views to reset positions.
		UISongView activeSongView = SongSelectGUI.instance.GetActiveSongView();
		activeSongView.ResetPosition();

		//Tween the window out..
		StartCoroutine(Helpers.TweenObjectX(activeSongView.uiElements, 1200, 0.4f, this));
		StartCoroutine(Helpers.TweenObjectX(guiSongView, 1200, 0.4f, this));

		yield return new WaitForSeconds(1f);

		if (instance == null){
			yield break;
		}

		guiOtherInfo.gameObject.SetActive(true);
		guiSongView.gameObject.SetActive(true);
		scoreAndMultiWindow.SetActive(true);
		redemptionPrizeBox.gameObject.SetActive(false);

		//Reset some positions...
		guiOtherInfo.localPosition = guiOtherInfoInitialPosition + new Vector3(1200, 0, 0);
		guiSongView.localPosition = guiSongviewInitialPosition + new Vector3(1200, 0, 0);

		//Tween them back in..
		StartCoroutine(Helpers.TweenObjectX(guiOtherInfo, -1200, 0.4f, this));
		StartCoroutine(Helpers.TweenObjectX(guiSongView, -1200, 0.4f, this));

		//Adjust unlock display GUI
		SongSelectGUI.instance.unlockDisplayArcade.transform.localPosition =
			SongSelectGUI.instance.unlockDisplayArcadeAnchor.localPosition;

		// The unlock display starts 200 above its anchor and tweens down by 200, so it settles on
		// the anchor. The CD camera does the same with 50 units below.
		SongSelectGUI.instance.unlockDisplayArcade.transform.localPosition += new Vector3(0, 200, 0);

		StartCoroutine(Helpers.TweenObjectY(
			SongSelectGUI.instance.unlockDisplayArcade.transform, -200, 0.4f, this));
		
		cdCamera.position = cdCameraInitialPosition + new Vector3(0, 50, 0);
		StartCoroutine(Helpers.TweenObjectY(cdCamera, -50, 0.8f, this));

		GlobalVars.ChangeState(state.songselect);

		//Destroy the entire tickets container
		UnityEngine.Object.Destroy(GameObject.Find("Tickets"));
		
		ShowPanels();

		transitioningState = false;
		
		yield return new WaitForSeconds(0.4f);

		//Disable song window..
		guiSongView.gameObject.SetActive(false);

		//Revert to bio info
		SongSelectGUI.instance.ShowSongInfo(HelperMethods.Decrypt(selectedID));
		SongSelectGUI.instance.redemptionView.SetActive(false);
		// Controls are released only after the state change and the GUI reset are done.
		controlLock = false;

		if (InGameCredits.HasDefaultCredits() == true){
			CreditEnteredStartTimer();
		}

	}

	public virtual IEnumerator BackOutOfNetLobby(){
		yield return StartCoroutine(BackOutOfNetLobby(false));
	}

	/// <summary>
	/// Returns from the net lobby to difficulty select. In timed non-free play it refuses once the
	/// timer has run out.
	/// </summary>
	public virtual IEnumerator BackOutOfNetLobby(bool immediate){
		if (GlobalVars.instance.freePlay == false && GlobalVars.instance.timerSelect > 0 && GlobalVars.timerRemaining <= 0){
			yield break;
		}
		
		// A zero category makes StartNetGame run SelectDifficulty again before starting.
		GlobalVars.playerDifficultyCategory = 0;

		controlLock = true;
		transitioningState = true;
		
		if(InputDragSongs.usingDrag && InputDragSongs.instance != null){
			InputDragSongs.instance.StopWheel();
		}

		SoundManager.instance.PlaySFX(1, sfxclip.cancelitem, 1.3f, 0.6f);

		// Panels leave upward here; BackOutOfDifficultySelect sends them downward with -1.
		HidePanels(1);
		
		if(immediate == false){
			yield return waitForSelect;
		}

		if (multiplayerItemContainer != null){
			Vector3 mPos = multiplayerItemContainer.transform.position;

			// y = 200 moves the multiplayer items off screen; ResetMultiItemPosition brings them
			// back to 0.
			mPos.y = 200;
			multiplayerItemContainer.transform.position = mPos;
		}

		GlobalVars.ChangeState(state.difficultyselect);
		difficultyContainer.SetActive(true);

		ShowPanels();

		transitioningState = false;
		controlLock = false;
	}

	/// <summary>
	/// Takes a chosen song from song select into gameplay. It stops the select timer, saves scores,
	/// tweens the GUI away, and zooms the camera. Finally it fades out, and Update finishes the
	/// load once the fade is complete.
	/// </summary>
	public virtual IEnumerator StartGame(){
		//Stop timer if running..
		if (GlobalVars.instance != null){
			if (GlobalVars.instance.timerSelect > 0){
				GlobalVars.instance.StopTimer();
			}
		}else{
			Debug.Log("SongSelect | StartGame() | GlobalVars was NULL.");
		}

		if (selectedDifficulty == null){
			Debug.Log("SongSelect | StartGame() | Selected difficulty is null! KILL EVERYTHING.");
			// The app quits outright when no difficulty is selected, and the fade never starts.
			Application.Quit();
			yield break;
		}

		//Save old file whilst loading new info...
		playSong = true;
		// Scores are saved before the scene change, while songTransforms still holds every song's
		// SongInfo.
		WriteHighScores();
		controlLock = true;

		GlobalVars.instance.mobileCancelButton.gameObject.SetActive(false);
		mobileOptionsInputs.gameObject.SetActive(false);

		//Turn off song 'info' GUI
		if (SongSelectGUI.instance != null){
			SongSelectGUI.instance.SetSongViewBioActive(HelperMethods.Decrypt(selectedID), false);
		}else{
			Debug.Log("SongSelect | StartGame() | SongSelectGUI was NULL.");
		}

		SongSelectGUI.instance.HideSongInfoWindow();
		SongSelectGUI.instance.HideUnlockWindowStart();

		yield return new WaitForSeconds(0.25f);

		MoveMainCamera(1, 0);
		MoveMainCamera(-1, 0.2f);
		
		// The info and song-view windows are tweened out only when the attract billboard is not
		// covering them.
		if (attractBillboardShown == false){
			yield return new WaitForSeconds(0.3f);

			if (guiOtherInfo != null){
				guiOtherInfo.localPosition = guiOtherInfoInitialPosition;
			}else{
				Debug.Log("SongSelect | StartGame() | guiOtherInfo was NULL.");
			}

			UISongView activeSongView = null;
			if (SongSelectGUI.instance != null){
				activeSongView = SongSelectGUI.instance.GetActiveSongView();
			}else{
				Debug.Log("SongSelect | StartGame() | SongSelectGUI was NULL.");
			}

			// Should never be null, but is sometimes.
			if (guiOtherInfo != null){
				StartCoroutine(Helpers.TweenObjectX(guiOtherInfo, 1200, 0.35f, this));
			}else{
				Debug.Log("SongSelect | StartGame() | guiOtherInfo was NULL.");
			}

			// Sometimes is null
			if (activeSongView != null && activeSongView.uiElements != null){
				StartCoroutine(Helpers.TweenObjectX(activeSongView.uiElements, 1200, 0.35f, this));
			}else{
				Debug.Log("SongSelect | StartGame() | l_activeSongView or uiElements was NULL.");
			}

			yield return new WaitForSeconds(0.30f);
		}

		// Starts the CD camera at its initial position and raises it by 50, the reverse of
		// QuitRedemption's drop.
		cdCamera.position = cdCameraInitialPosition;
		StartCoroutine(Helpers.TweenObjectY(cdCamera, 50f, 0.6f, this));

		//Show the Loading camera..
		worldCamera.gameObject.GetComponent<Animation>().Play("camera-zoomtowheel", PlayMode.StopAll);

		yield return new WaitForSeconds(1f);

		//Start fading to black.. (This also start song loading)
		Fader.instance.FadeOut();

	}
	
	/// <summary>
	/// Moves from song select to difficulty select for the highlighted song. It starts loading that
	/// song's data (keyed by its lower-cased short title) and builds the difficulty list.
	/// </summary>
	public virtual IEnumerator SelectSong(){
		selectedSongInfo.CopyInfoTo(song);

		if (GlobalVars.instance != null){
			GlobalVars.instance.PopulateUnlockGoals(song);
			yield return StartCoroutine(GlobalVars.instance.SetScoreUnlockBanner(song));
		}

		//Go to diff select..
		GlobalVars.ChangeState(state.difficultyselect);
		if (songsContainer != null){
			songsContainer.SetActive(false);
		}

		if (difficultyContainer != null){
			difficultyContainer.SetActive(true);
		}

		StartCoroutine(AssetLoader.instance.WaitForSongSpecificDataToLoad(song.shortTitle.ToString().ToLower(), GlobalVars.instance.stereoAudio));
		LoadDifficulties();

		//If creditsRequired has not yet been met, back out.
		if ((GlobalVars.instance.freePlay == false && GlobalVars.autoplay == false && InGameCredits.HasEnoughCredits(
			song.GetCreditsRequired(), HelperMethods.Decrypt(song.requiresGold), HelperMethods.Decrypt(GlobalVars.playerLogin)) == false) ||
			song.IsSelectable(GlobalVars.playerLevel) == false){

			StartCoroutine(BackOutOfDifficultySelect());
		}
	}

	/// <summary>
	/// Angle per frame is deltaTime × speedFactor / 60 × worldSpinSpeed. For example, with
	/// speedFactor 120, worldSpinSpeed 3 and 0.5 s elapsed, the world turns 0.5 × 2 × 3 = 3 units.
	/// </summary>
	public virtual void RotateWorld(float speedFactor){
	   worldTransform.Rotate(Vector3.forward, (float)(PreciseTime.deltaTime * (speedFactor / 60f) * GlobalVars.instance.worldSpinSpeed));
	}

	public virtual void AnimateHowToPlayBorder(){
		// Progress wraps by whole steps into the range up to and including 1; for example, 0.98 +
		// 0.05 = 1.03 becomes 0.03.
		howToPlayBorderProgress += (float)PreciseTime.deltaTime * 1f;

		while (howToPlayBorderProgress > 1){
			howToPlayBorderProgress -= 1;
		}

		// sharedMaterial is changed in place, so every renderer using this material scrolls with
		// it.
		animateHowToPlayRenderer.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(howToPlayBorderProgress, howToPlayBorderProgress));
		animateHowToPlayRenderer.sharedMaterial.SetTextureOffset("_BumpMap", new Vector2(howToPlayBorderProgress, howToPlayBorderProgress));
	}

	public virtual void Update(){

		// Always rotate the world, but slower in menus.
		if (GlobalVars.playerstate == state.redemption){
			RotateWorld(REDEMPTION_WHEEL_SPEED);
		}else{
			RotateWorld(INITIAL_WHEEL_SPEED);
		}

		if (loadComplete == false){
			return;
		}


		// Update Inputs
		if (controlLock == false){
			// Input is polled only while controls are unlocked.
			buttonType = GetInputs();

			// The settings button is brought back only when both mobile buttons are hidden.
			if (GlobalVars.instance.mobileCancelButton.gameObject.activeSelf == false &&
				GlobalVars.instance.mobileSettingsButton.gameObject.activeSelf == false){
				GlobalVars.instance.mobileSettingsButton.gameObject.SetActive(!instance.controlLock);
			}
		}
		
		//Audio previews start here
		if (song != null && GlobalVars.playerstate != state.redemption){
			AudioPreviews();
		}

		// Like the preview check above, this runs only when a song is assigned.
		if (song != null){
			song.beatsElapsed = 1;
		}

		// Counts down the delay that SwitchSong sets before a video may play.
		if (videoPlayDelayRemaining > 0){
			videoPlayDelayRemaining -= (float)PreciseTime.deltaTime;
		}
		
		UpdateCDs();
		
		//Reorder song wheel appropriately after bulk async product enabled/disabled on IAP.
		if (IAPController.productsUpdated){
			// The flag is cleared before reordering, so one batch of IAP changes reorders the
			// wheel once.
			IAPController.productsUpdated = false;

			ResetOrderSongWheel();
		}

		//Update wheels based on state..
		if (GlobalVars.playerstate == state.songselect){
			UpdateSongWheel();
		}else if (GlobalVars.playerstate == state.difficultyselect){
			UpdateDifficultyWheel();
		}else if (GlobalVars.playerstate == state.redemption && GlobalVars.instance.redemptionRoulette){
			UpdateTicketWheel();
		}else if (GlobalVars.playerstate == state.netlobby){
			UpdateMultiplayerWheel();
		}

		//Start play game or keep waiting
		if (playSong == true){
			// Needs an exactly full fade. Clearing playSong and setting enterGameplay keeps this
			// block from running on a later frame.
			if (Fader.instance.fadeAmount == 1 && !enterGameplay){ //Only load the song once.
				playSong = false;

				if (selectedDifficulty == null){
					Debug.Log("Selected difficulty is null! KILLING EVERYTHING.");
					Application.Quit();
					return;
				}
				
				enterGameplay = true;

				SongOptions.instance.lastSelectedSongName =
					song.GetUniqueName();

				SaveData.SetString("lastSelectedSongName",
				                   SongOptions.instance.lastSelectedSongName);

				if (Notefield.beginnerMode){
					// Beginner difficulties turn on the triple mod and pro difficulties the pro
					// mod.
					GlobalVars.instance.SetMod(mod.triple, true);
				}

				if (Notefield.proMode){
					GlobalVars.instance.SetMod(mod.pro, true);
				}

				//Go to song immediately, note: This must be disable if we want attract mode support.
				if (startingNextLevel == false){
					
					startingNextLevel = true;
					SoundManager.instance.StopAllMusic();
					SoundManager.instance.StopMusic(1, true);
					
					//Unlink any previews and prepare for the song load screen.
					song.sample = null;
					song.CDTitle = null;
					
					AssetLoader.instance.UnloadAllSongSelectionData(false);

					if (GlobalVars.autoplay){
						// Autoplay turns pro off again, after it may have been set above, and this
						// happens before settings are saved.
						GlobalVars.instance.SetMod(mod.pro, false);
					}

					GlobalVars.instance.SaveSettings();

					UnityEngine.SceneManagement.SceneManager.LoadScene(HelperConsts.TRANSITION_SCENE);
					UnityEngine.SceneManagement.SceneManager.LoadScene(HelperConsts.GAMEPLAY_SCENE);
				}
			}
		}
		
		//Net Game server connectivity timer - begin connecting if we fail.
		if (GlobalVars.onServer && GlobalVars.netGameCom != null){
		
			if (GlobalVars.playerstate == state.netlobby || GlobalVars.playerstate == state.difficultyselect){
				if (inAttractMode == false){
					// The timer runs down, past zero into negative values, only in the lobby or
					// difficulty select outside attract mode.
					timeUntilMultiGame -= (float)PreciseTime.unscaledDeltaTime;
				}
			}
			
			// For example, with forceFailedNetgameAfter = 10 and a timer starting at 5, this fires
			// after 15 s of waiting.
			if (timeUntilMultiGame <= -GlobalVars.instance.forceFailedNetgameAfter){
				Debug.Log("SongSelect | Update | TimeUntilMultiGame <= ForceFailedNetgameAfter, flagging server as offline and reconnecting.");

				//Try connecting to the netgame server again, loops until server is live.
				UNETClient.instance.ReconnectToGameServer();
			}
			
			//Force begin singlegame if we remain in multi-lobby after elapsed time.
			if (GlobalVars.playerstate == state.netlobby && timeUntilMultiGame <= -GlobalVars.instance.forceFailedNetgameAfter){
				Debug.Log("SongSelect | Update() | Force-starting failed netgame as singlegame after " + timeUntilMultiGame);

				// In the lobby, the timer is reset to 0, which ends both threshold checks, and the
				// player is pushed into a single game.
				timeUntilMultiGame = 0;
				GlobalVars.ChangeState(state.singlegame);
				StartCoroutine(StartGame());
			}
		}
	}

	/// <summary>
	/// Starts the selected song from difficulty select or the lobby, and returns whether the start
	/// went ahead. It is refused when the state is wrong, a selection is missing, or a back-out or
	/// single-game start has blocked net games.
	/// </summary>
	public virtual bool StartNetGame(UNETGame netGameCom){
		if (GlobalVars.playerstate != state.difficultyselect && GlobalVars.playerstate != state.netlobby){
			Debug.Log(GlobalVars.playerstate);
			Debug.Log("player state is wrong");
			return false;
		}
		
		if (selectedDifficulty == null || selectedSong == null){
			Debug.Log("selected song or difficulty is null.");
			return false;
		}

		if (dontStartNetGame || forceStartSingleGame){
			Debug.Log("dont start net game.");
			return false;
		}
		
		// A zero category means the difficulty has not been applied since the last lobby back-out,
		// so it is applied again here.
		if (selectedDifficulty != null && GlobalVars.playerDifficultyCategory == 0){
			if(SelectDifficulty() == false){
				Debug.Log("select difficulty failed");	
				return false;
			}		
		}
		
		//Always update from netgame based on player count..
		if (GlobalVars.netGameCom.connectedPlayers.Count > 1){
			GlobalVars.ChangeState(state.netgame);
		}else{
			GlobalVars.ChangeState(state.singlegame);
			UNETClient.instance.LeaveRoom();
		}
		
		StartCoroutine(StartGame());
		
		return true;
	}

	public virtual void AttractModeSequence(){}

	public virtual void SelectFreeSongButtonHit(){
		if(controlLock == false && GlobalVars.playerstate == state.songselect){
			SelectFreeSong(false);
		}
	}

	/// <summary>
	/// Jumps the song wheel to the next entry of the free-song list, or to a random entry when
	/// randomSong is true, and then advances the list position. If no song matches, the selection
	/// stays put but the position still moves on. For example, with 3 entries and a counter of 2,
	/// it wraps to 0.
	/// </summary>
	public virtual void SelectFreeSong(bool randomSong){
        if(randomSong){
            nextFreeSongCounter = UnityEngine.Random.Range(0, SongInfo.freeSongList.Length);
        }

        for(int i = 0; i < songTransforms.Count; i++){
            SongInfo songInfo = (SongInfo)songTransforms[i].GetComponent(typeof (SongInfo));

            if(string.Equals(HelperMethods.Decrypt(SongInfo.freeSongList[nextFreeSongCounter]), songInfo.GetUniqueName())){
                selectedID = i;
                ResetOrderSongWheel();
            }
        }

        nextFreeSongCounter++;
        if(nextFreeSongCounter >= SongInfo.freeSongList.Length)
            this.nextFreeSongCounter = 0;
	}

	public virtual void HidePanels(int direction){
		// direction +1 puts the target 400 units above the selection bracket and -1 puts it 400
		// below; ShowPanels puts it back on the bracket.
		songPosition.y  = selectionBracket.position.y + direction * 400;
	}

	public virtual void ShowPanels(){
		songPosition.y = selectionBracket.position.y;
	}

	public virtual IEnumerator BackOutOfDifficultySelect(){
		yield return StartCoroutine(BackOutOfDifficultySelect(false));
	}

	/// <summary>
	/// Leaves difficulty select for song select. It destroys the difficulty and multiplayer items,
	/// leaves any net room and unloads song data. In timed non-free play outside attract mode it
	/// refuses when less than timerDifficulty + 1 remains; for example, with timerDifficulty 10 and
	/// 10.5 s left, 10.5 &lt; 11 blocks it.
	/// </summary>
	public virtual IEnumerator BackOutOfDifficultySelect(bool immediate){
		if (GlobalVars.instance.freePlay == false && GlobalVars.instance.timerSelect > 0 && GlobalVars.timerRemaining < GlobalVars.timerDifficulty + 1 && !inAttractMode){
			yield break;
		}

		//Remove some time for timed events as we're backing out.
		if (GlobalVars.instance.freePlay == false && inAttractMode == false){
			GlobalVars.instance.DecrementTimer();
		}

		controlLock = true;
		transitioningState = true;

		if(InputDragSongs.usingDrag && InputDragSongs.instance != null){
			InputDragSongs.instance.StopWheel();
		}
		// Blocks StartNetGame for the length of the back-out; it is cleared again near the end.
		dontStartNetGame = true;
		SoundManager.instance.PlaySFX(1, sfxclip.cancelitem, 1.3f, 0.6f);
		
		MultiItemReset();
		
		playSample = false;
		playSampleComplete = true;
		
		HidePanels(-1);
		
		if(immediate == false){
			yield return waitForSelect;
		}

		//Desctroy all stuff..
		if (difficultyContainer != null){
			// Unity destroys objects only at the end of the frame, so the SetActive(false) call
			// further down still reaches this container.
			UnityEngine.Object.Destroy(difficultyContainer);
		}

		if (multiplayerItemContainer != null){
			UnityEngine.Object.Destroy(multiplayerItemContainer);
		}

		difficulties.Clear();

		GlobalVars.ChangeState(state.songselect);
		songsContainer.SetActive(true);

		if (difficultyContainer != null){
			difficultyContainer.SetActive(false);
		}

		ShowPanels();

		UNETClient.instance.LeaveRoom();
		dontStartNetGame = false;
		transitioningState = false;
		
		if (AssetLoader.instance != null){
			AssetLoader.instance.UnloadAllSongSpecificData(true);
		}

		controlLock = false;
		GlobalVars.instance.mobileSettingsButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// In song select it moves the selection one song forward or back, wrapping at the ends, and
	/// resets the preview and best-score state. In difficulty select it only steps
	/// selectedDifficultyID, with no wrapping here.
	/// </summary>
	public virtual void SwitchSong(bool next){
		if (GlobalVars.playerstate == state.songselect){
			GlobalVars.playerBestScore = 0;
			GlobalVars.playerBestPercent = 0;

			if (GlobalVars.instance.showVideos == false){
				worldScreenController.UpdateVideoScreens();
			}

			loadSongInfo = false;

			if (next){
				// selectedID is stored obscured, so it is decrypted for the arithmetic. With 5
				// songs, 4 + 1 = 5 wraps to 0, and 0 - 1 = -1 wraps to 4.
				selectedID = HelperMethods.Decrypt(selectedID) + 1;
				if (HelperMethods.Decrypt(selectedID) > songTransforms.Count - 1){
					selectedID = 0;
				}else if (HelperMethods.Decrypt(selectedID) < 0){
					selectedID = songTransforms.Count - 1;
				}
				StartCoroutine(FlipCD(cdTransforms[HelperMethods.Decrypt(selectedID)], HelperMethods.Decrypt(selectedID), true));
			}else{
				selectedID = HelperMethods.Decrypt(selectedID) - 1;
				if (HelperMethods.Decrypt(selectedID) > songTransforms.Count - 1){
					selectedID = 0;
				}else if (HelperMethods.Decrypt(selectedID) < 0){
					selectedID = songTransforms.Count - 1;
				}
				StartCoroutine(FlipCD(cdTransforms[HelperMethods.Decrypt(selectedID)], HelperMethods.Decrypt(selectedID), false));
			}

			//Delay playing
			videoPlayDelayRemaining = videoPlayDelay;

			//remove selected audio preview from song
			song.sample = null;
			// -1 resets the cached credit cost for the newly selected song.
			song.cachedCredits = -1;

			//Only play a sample when we are NOT using drag mechanism.
			if(InputDragSongs.usingDrag == false){
				playSample = true;
			}

			initialSongSelected = false;
		}else if (GlobalVars.playerstate == state.difficultyselect){
			if (next){
				selectedDifficultyID++;
			}else{
				selectedDifficultyID--;
			}
		}

		if(GlobalVars.playerstate != state.netlobby){
			SoundManager.instance.PlaySFX(1, sfxclip.wheel, 1f, 0.7f);
		}
	}

	public virtual button GetInputs(){
		return InputOptions.instance.buttonType;
	}

    /// <summary>
    /// Builds the attract song list from the "popularSongs" file. It keeps the entries that are
    /// keys of availableSongs, in file order, filtered by region when region-only attract is on. No
    /// yield is used, so all of this work runs when the method is called, and an empty enumerator
    /// is returned.
    /// </summary>
    public virtual IEnumerator ReadAttractSongs(){
        string[] popularSongs = FileHandler.ReadFile("popularSongs", null);

        if(popularSongs != null){
            List<string> popularerSongs = new List<string>();

            for(int overAllSongs = 0; overAllSongs < popularSongs.Length; overAllSongs++){
                string allSongs;

                IEnumerator songEnum = GlobalVars.availableSongs.Keys.GetEnumerator();
                while(songEnum.MoveNext()){
                    allSongs = (string)songEnum.Current;

                    if(string.Equals(allSongs, popularSongs[overAllSongs])){
                        popularerSongs.Add(popularSongs[overAllSongs]);
                        GlobalVars.useAttractSonglist = true;
                        break;
                    }
                }
            }

            if(GlobalVars.useAttractSonglist){
                GlobalVars.attractSonglist.Clear();

                for(int i = 0; i < popularerSongs.Count; i++){
                    // An entry is kept when region filtering is off, when its region matches, or
                    // when no region is set.
                    if (!GlobalVars.regionOnlyAttract || 
                        GlobalVars.songRegions[popularerSongs[i]] == GlobalVars.instance.region || 
                        GlobalVars.instance.region == Region.none){
                        GlobalVars.attractSonglist.Add(popularerSongs[i]);
                    }
                }

                //Disable the attract songlist if regionOnlyAttract is enabled and we don't have enough songs.
                if(GlobalVars.attractSonglist.Count < 2){

                    GlobalVars.useAttractSonglist = false;
                    
                }
            }

            // This setting overrides everything above and turns the list off.
            if(!GlobalVars.instance.enableAttractSonglist){
                GlobalVars.useAttractSonglist = false;
            }
        }
        return new object[0].GetEnumerator();
    }

	/// <summary>
	/// Parses the high-score file into localHighscores, keyed by song title. Each record is a title
	/// line followed by up to highScoreCount lines starting with the separator. Each stored entry
	/// is the rest of the line after the first separator: name, score, percent and pro flag, as
	/// WriteHighScores joins them.
	/// </summary>
	public virtual void ReadHighscores(){
		string[] rawText = FileHandler.ReadFile(GlobalVars.instance.highScoreFileName, Application.persistentDataPath);

		if(object.ReferenceEquals(rawText, null))
			return;

		for (int i = 0; rawText.Length > i;) {
			if (rawText.Length == 0) return;  // couldn't read file. (none found).
            
            string songTitle = null;
            string[] highScores = new string[GlobalVars.highScoreCount];

            // Slot j = 0 takes the title, and slots 1 to highScoreCount take the scores at index j
            // - 1.
            for(int j = 0; j < GlobalVars.highScoreCount + 1; j++){
                if (rawText.Length <= i)
                    break;

                try{

                    if (rawText[i].Length < GlobalVars.instance.textStringSeparator.Length){
						// Lines shorter than the separator do not use a slot.
						j--;  // current line being read is not a high score line
					}else if(!string.Equals(rawText[i].Substring(0, GlobalVars.instance.textStringSeparator.Length),
						GlobalVars.instance.textStringSeparator)){
						if (j == 0) { songTitle = rawText[i]; }
					} else {
						// A score line with no title yet before it is skipped, and the slot is
						// reused.
						if (j == 0) { j--; continue; }
						highScores[j - 1] = rawText[i].Substring(
							GlobalVars.instance.textStringSeparator.Length);
					}
                }finally{
                    // Being in finally, the line index moves on even when the continue above is
                    // taken.
                    i++;
                }
			}
			
			if(songTitle == null){
				continue;
			}
			
			// When a title appears twice, the first record is kept.
			if(!localHighscores.ContainsKey(songTitle))
				localHighscores.Add(songTitle, highScores);
		}
	}
	
	public virtual void CheckAllBannersForFreeSongs(){
		// Reapplies the current sort type's tags to every song item in the original, unsorted
		// list.
		for(int i = 0; i < originalSongTransforms.Count; i++){
			SongItem item = (SongItem)originalSongTransforms[i].GetComponent(typeof (SongItem));
			item.SetTags(GlobalVars.instance.playerSortType);
		}
	}

	/// <summary>
	/// Writes one title line (the short title) per song, then one line per score in the form
	/// separator, name, separator, score, separator, percent, separator, pro flag 0/1.
	/// ReadHighscores reads this layout back.
	/// </summary>
	public virtual void WriteHighScores(){
		writeText.Clear();

		for (int songList1 = 0; songList1 < songTransforms.Count; songList1++){
			SongInfo info = (SongInfo)songTransforms[songList1].GetComponent(typeof (SongInfo));

			lineHelper.Length = 0;
			lineHelper.Append(info.shortTitle.ToString());

			writeText.Add(lineHelper.ToString());

			for (int scores = 0; scores < info.highScoreName.Length; scores++){
				lineHelper.Length = 0;
				lineHelper.Append(GlobalVars.instance.textStringSeparator);
				lineHelper.Append(info.highScoreName[scores]);
				lineHelper.Append(GlobalVars.instance.textStringSeparator);
				// The number formats use the current culture, so the decimal mark follows the
				// device's locale.
				lineHelper.Append(info.highScore[scores].ToString("F4"));
				lineHelper.Append(GlobalVars.instance.textStringSeparator);
				lineHelper.Append(info.highScorePercent[scores].ToString("F6"));
				lineHelper.Append(GlobalVars.instance.textStringSeparator);
				lineHelper.Append(Helpers.Bool2Int(info.highProScore[scores]));

				writeText.Add(lineHelper.ToString());
			}
		}

		if (writeText != null &&
			writeText.Count > 0){
			FileHandler.WriteFile(GlobalVars.instance.highScoreFileName, Application.persistentDataPath, writeText.ToArray());
		}
	}

	/// <summary>
	/// Runs at call time and returns an empty enumerator. It swaps in the item's banner and sets
	/// the CD title with a null third argument.
	/// </summary>
	public virtual IEnumerator LoadInDefaultAssets(SongInfo songInfoToLoad, SongItem songItemToLoad, Transform cdTransform){
		songItemToLoad.ReplaceBanner();
		SetCDTitle(songInfoToLoad, cdTransform, null);
		return new object[0].GetEnumerator();
	}
}

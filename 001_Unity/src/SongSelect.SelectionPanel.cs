/*
 * Runs the song-select screen: InitSongSelect restores audio and settings, decides whether a
 * redemption prize or spin is pending, slides the world, wheel and panels in, waits for enough
 * songs, and only then clears controlLock and sets loadComplete. The selection coroutines share
 * controlLock, transitioningState, selectedID and the shared song object. ChangeSelection copies
 * the picked SongInfo into song. SelectSongPanel starts SelectSong and waits for it before
 * deciding the lock state. The wheel-ordering and multiplayer-reset helpers guard against stacked
 * coroutines with attractWheelCoroutine and the RMIPreset counter.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Networking;

public partial class SongSelect : MonoBehaviour {

    /// <summary>
    /// loadComplete stays false until the intro tweens finish and control is unlocked near the end.
    /// </summary>
    public IEnumerator InitSongSelect() 
	{
        loadComplete = false;


        GlobalVars.attractWaitElapsed = 0;

        LoadScripts();

        SoundManager.instance.RestoreEQ();

		GlobalVars.instance.mobileSettingsButton.gameObject.SetActive (!SongSelect.instance.controlLock);
       
        // A negative speed multiplier flips the playfield; for example -1 sets inverseScreen true,
        // while 0 or 2 leave it false.
        if (!(SongOptions.instance.speedNewMultiplier < 0))
            GlobalVars.inverseScreen = false;
        else
            GlobalVars.inverseScreen = true;

		mobileBillboardMaterial.color = new Color (0.3f, 0.3f, 0.3f, 1f);

        Software.instance.ForceCheckViewports();

        Software.instance.SetupMobileUI();
        ReadHighscores();
        if (GlobalVars.pendingIPCheck)
            Communications.instance.ForceCheckIP();
        if (UNETClient.queuedConnection)
            StartCoroutine (UNETClient.instance.MakeConnection());
        else
            UNETClient.queuedConnection = false;

        SoundManager.instance.CheckVolume();
        // Without roulette enabled, pending spins are dropped, so the spin branch below cannot
        // run.
        if (!GlobalVars.instance.redemptionRoulette)
            GlobalVars.redemptionSpinsDue = 0;
        // Redemption starts only when no redemption error is reported, and a due prize takes
        // precedence over pending spins. Both branches set bpm to 1000, so the INITIAL_WHEEL_SPEED
        // default further down does not replace it.
        if (!GlobalVars.instance.CheckRedemptionError()) {
			if (GlobalVars.instance.redemptionPrizeDue > 0) {
				GlobalVars.playerstate = state.redemption;
				song.bpm = 1000;
				redemptionPrizeBox.gameObject.SetActive (true);
				guiOtherInfo.gameObject.SetActive (false);
				scoreAndMultiWindow.SetActive (false);
				StartCoroutine (AwardPrize ());
			} else if (GlobalVars.redemptionSpinsDue > 0) {
				GlobalVars.playerstate = state.redemption;
				GlobalVars.instance.CalculateProbabilities ();
				LoadTickets ();
				redemptionPrizeBox.gameObject.SetActive (true);
				guiOtherInfo.gameObject.SetActive (false);
				scoreAndMultiWindow.SetActive (false);
				StartCoroutine (SongSelectGUI.instance.SpinReady ());
				song.bpm = 1000;
			}
		}
        song.credits = InGameCredits.CreditDefault;
		StartCoroutine (SoundManager.instance.LoadMusic (menuMusic));
		// Redemption swaps in its own music; outside redemption, menu music starts only when not
		// on a server.
		if (GlobalVars.playerstate == state.redemption)
			StartCoroutine (PlayRedemptionMusic ());
		else if (!GlobalVars.onServer)
			StartCoroutine (SoundManager.instance.PlayMusic (0, 0, true, true, true));
       
        StartCoroutine(SoundManager.instance.UpdateMenuMusicSync());
        Fader.instance.FadeIn();
        // Applies only when nothing above set a bpm.
        if (song.bpm == 0)
            song.bpm = INITIAL_WHEEL_SPEED;

        Assets.instance.SetSkin();

        StartCoroutine(MoveWorldAndWheelIn(1f, 0.2f));
        StartCoroutine(PopulateSongWheelAndCDs());
        
        // Holds the rest of setup until EnoughSongsLoaded reports true, while
        // PopulateSongWheelAndCDs, started just above, fills the wheel.
        while (!EnoughSongsLoaded()) {
            yield return null;
        }
        instance.CheckAllBannersForFreeSongs();
        ShowPanels ();

		// Outside redemption both panels slide in; in redemption only the song view does, because
		// guiOtherInfo was hidden above. Each 0.4 s wait matches a tween's duration.
		if (GlobalVars.playerstate != state.redemption) {
			StartCoroutine (Helpers.TweenObjectY (SongSelectGUI.instance.unlockDisplayArcade.transform, -200f, 0.4f, this));
			StartCoroutine (Helpers.TweenObjectY (cdCamera, -50, 0.8f, this));

			guiOtherInfo.gameObject.SetActive (true);
			guiSongView.gameObject.SetActive (true);
			yield return new WaitForSeconds (0.4f);
			StartCoroutine (Helpers.TweenObjectX (guiOtherInfo, -1200, 0.4f, this));
			StartCoroutine (Helpers.TweenObjectX (guiSongView, -1200, 0.4f, this));
			yield return new WaitForSeconds (0.4f);
		} else {
			guiSongView.gameObject.SetActive (true);
			yield return new WaitForSeconds (0.4f);
			StartCoroutine (Helpers.TweenObjectX (guiSongView, -1200, 0.4f, this));
			yield return new WaitForSeconds (0.4f);
		}
		mobileOptionsInputs.gameObject.SetActive (true);

		if (GlobalVars.playerstate != state.redemption)
			SongSelectGUI.instance.ShowSongInfo (HelperMethods.Decrypt(selectedID));
		else {
			// In redemption, -1 is passed to ShowSongInfo instead of a song index.
			SongSelectGUI.instance.redemptionView.SetActive (true);
			SongSelectGUI.instance.ShowSongInfo (-1);
		}
		SongSelectGUI.instance.ShowGUI();

		guiSongView.gameObject.SetActive (false);

		// Input unlocks only here, after every panel is in place.
		controlLock = false;
		loadComplete = true;

        GlobalVars.instance.HideLoadingScreenCRT();
        
        UNETClient.instance.UpdateGameLobbyInfo();
        // Beginner mode lasts a single visit: it clears triple mode and the mod icons. Pro mode is
        // also cleared, and the pro mod is removed unless the player prefers it.
        if (Notefield.beginnerMode) {
            Notefield.beginnerMode = false;
            GlobalVars.instance.tripleMode = false;
            GlobalVars.instance.ClearModIcons();
        }
        Notefield.proMode = false;
        if (!GlobalVars.playerPrefersPro)
            GlobalVars.instance.SetMod(mod.pro, false);

        if (GlobalVars.playerstate == state.redemption)
            ShowPanels();

        // The display shows the multiplier times four with no decimals; for example 0.5 shows "2".
        mobileSpeed.text = (SongOptions.instance.speedNewMultiplier * 4).ToString("F0");
        if (!GlobalVars.instance.tripleMode)
			mobileOptions [2].sprite = mobileLaneGraphics [1];
		else
			mobileOptions [2].sprite = mobileLaneGraphics [0];

		if (HelperMethods.Decrypt(GlobalVars.playerLogin))
			StartCoroutine (InGameCredits.OnMobileLogin (GlobalVars.instance));
    }
    /// <summary>
    /// Tweens the world camera to z = 350 over worldDelay, then waits an extra half second before
    /// moving the main camera. With InitSongSelect's arguments (1, 0.2), the main camera starts
    /// moving after 1.5 s.
    /// </summary>
    public IEnumerator MoveWorldAndWheelIn(float worldDelay, float wheelDelay)
    {
        StartCoroutine(Helpers.TweenObject(worldCamera, new Vector3(0, 0, 350f), worldDelay,true, true, this));
        yield return new WaitForSeconds(worldDelay + 0.5f);
        MoveMainCamera(1, wheelDelay);
    }

    /// <summary>
    /// Fades the current music out over half a second before switching to the redemption clip and
    /// looping it.
    /// </summary>
    public IEnumerator PlayRedemptionMusic()
    {
        SoundManager.instance.FadeOutMusic(1, 0.5f);
        yield return new WaitForSeconds(0.5f);
        SoundManager.instance.LoadMusic(musicclip.redemption);
        StartCoroutine(SoundManager.instance.PlayMusicLoop(1));
        
    }

    /// <summary>
    /// Shows the amount due and waits for every song to load. It slides the prize box in only once,
    /// then starts DispenseTicket every 0.2 s; the IsInvoking check keeps a second call from
    /// doubling the rate.
    /// </summary>
    public IEnumerator AwardPrize()
    {
        prizeBoxDisplay.text = GlobalVars.instance.redemptionPrizeDue.ToString();
        while (!allSongsLoaded) {
            yield return null;
        }
        if (!prizeBoxDisplayed) {
            prizeBoxDisplayed = true;
            redemptionPrizeBox.gameObject.SetActive(true);
            redemptionPrizeBox.localPosition = prizeBoxFinalPosition;
            StartCoroutine(Helpers.TweenObject(redemptionPrizeBox, prizeBoxInitialPosition, prizeBoxFinalPosition, 0.2f, this));
            yield return new WaitForSeconds(0.2f);
        }
        prizeBoxTimeStart = PreciseTime.unscaledTime;
        if (!IsInvoking("DispenseTicket"))
            InvokeRepeating("DispenseTicket", 0, 0.2f);
        // While spins remain, this stops and leaves dispensing running; otherwise it waits for any
        // spin to settle, then dispenses until nothing is due.
        if (GlobalVars.redemptionSpinsDue > 0)
            yield break;
        while (redemptionSpinning || redemptionSpun)
        {
            yield return null;
        }

        while (GlobalVars.instance.redemptionPrizeDue > 0)
        {
            // The error check is skipped while fakeTicketProcessing is set, so only the due count
            // can end the loop.
            if (!GlobalVars.instance.fakeTicketProcessing)
                if (GlobalVars.instance.CheckRedemptionError())
                    break;
            yield return null;
        }

        StartCoroutine(QuitRedemption());
    }

    /// <summary>
    /// Stops at once when the selected song has no sample file.
    /// </summary>
    public IEnumerator GetSelectedSample() {
        if (System.String.IsNullOrEmpty(song.sampleFileName.ToString()))
            yield break;
		int id = HelperMethods.Decrypt(selectedID);
        SongInfo si = null;
		// The bounds check leaves si null for an out-of-range ID, which skips asset loading and
		// the sample copy.
		if (id >= 0 && id < songTransforms.Count)
			si = songTransforms [id].GetComponent<SongInfo> ();
        // Assets are loaded when any of sample, banner or CDTitle is missing.
        if (si != null && (si.sample == null || si.banner == null || si.CDTitle == null)) {
            yield return StartCoroutine (AssetLoader.instance.WaitForSongSelectionDataToLoad (song.shortTitle.ToString ().ToLower (), GlobalVars.instance.stereoAudio));
            LoadInAssetsImmediate(si, songTransforms[id].GetComponent<SongItem>(), cdTransforms[id]);
        }

		// The wait above can outlast a selection change; stopping here keeps the old song's sample
		// from replacing the new one.
		if (HelperMethods.Decrypt(selectedID) != id)
			yield break;
        if (si != null)
            if (song.sample == null || song.sample != si.sample) {
                song.sample = si.sample;
            }
        // Drag input has no separate confirm step, so the sample is flagged to play right away.
        if (InputDragSongs.usingDrag)
            playSample = true;
    }
	/// <summary>
	/// Sets loadSongInfo at once, which SelectSongPanel waits on. It waits until the song is
	/// preloaded, then copies its data into the shared song.
	/// </summary>
	public IEnumerator ChangeSelection(int index, SongInfo newSelected)
    {
        loadSongInfo = true;
        selectedSong = songTransforms[index];
        selectedSongInfo = newSelected;

        while (!newSelected.preloaded)
            yield return null;
        song.banner = newSelected.banner;
        song.sample = newSelected.sample;
        song.levelLock = newSelected.levelLock;
        // Lists are cleared and refilled instead of reassigned, so song keeps its own list
        // instances.
        song.unlockConditions.Clear();
        for (int i = 0; i < newSelected.unlockConditions.Count; i++)
            song.unlockConditions.Add(newSelected.unlockConditions[i]);
        song.unlockGoals.Clear();
        for (int i = 0; i < newSelected.unlockGoals.Count; i++)
            song.unlockGoals.Add(newSelected.unlockGoals[i]);
        newSelected.selected = true;
        song.bpm = newSelected.bpm;
        song.credits = newSelected.credits;
        song.cachedCredits = newSelected.cachedCredits;
        song.requiresGold = HelperMethods.Decrypt(newSelected.requiresGold);
        // Each StringBuilder is emptied by setting Length to 0 and then refilled with Append.
        song.shortTitle.Length = 0;
        song.shortTitle.Append(newSelected.shortTitle.ToString());
        // Restarts the delay used before the next song change.
        songChangeTimeRem = timeBetweenSongs;
        loadSample = false;
        song.sampleFileName.Length = 0;
        song.sampleFileName.Append(newSelected.sampleFileName.ToString());
        song.bio.Length = 0;
        song.bio.Append(newSelected.bio.ToString());
        song.sampleLength = newSelected.sampleLength;
        song.highScoreName = newSelected.highScoreName;
        song.highScore = newSelected.highScore;
        song.highScorePercent = newSelected.highScorePercent;
        song.highProScore = newSelected.highProScore;
        if (EnoughSongsLoaded() && !guiSongView.gameObject.activeSelf)
            SongSelectGUI.instance.ShowGUI();
        SongSelectGUI.instance.ShowHighScores(0.6f);
    }
	/// <summary>
	/// Reorders the wheel, then runs the lock, hide and wait sequence. Unlike SelectSong, it always
	/// brings the panels back and unlocks.
	/// </summary>
	public IEnumerator SelectSongPanelDelayedRef(){
		OrderSongWheel (false, true);
		controlLock = true;
		transitioningState = true;
		if(InputDragSongs.usingDrag&&InputDragSongs.instance!=null)
		InputDragSongs.instance.StopWheel ();
		SoundManager.instance.PlaySFX (1, sfxclip.selectitem, 2.5f, 0.6f);
		HidePanels ();

		yield return waitForSelect;

		ShowPanels();

		transitioningState = false;
		controlLock = false;
	}

	/// <summary>
	/// Locks input and hides panels for waitForSelect, then starts a single game or moves to the
	/// net lobby.
	/// </summary>
	public IEnumerator SelectSong () {
		controlLock = true;
		transitioningState = true;
		if(InputDragSongs.usingDrag&&InputDragSongs.instance!=null)
		InputDragSongs.instance.StopWheel ();
		SoundManager.instance.PlaySFX (1, sfxclip.selectitem, 2.5f, 0.6f);
		HidePanels ();

		yield return waitForSelect;

		if (difficultyContainer != null)
			difficultyContainer.SetActive (false);

		// Runs a single game when off-server, on autoplay, or once the multiplayer countdown is
		// past the forced-fail limit. For example, with forceFailedNetgameAfter at 10, a
		// timeUntilMultiGame of -12 is not above -10, so a single game starts and the client
		// reconnects.
		if (!GlobalVars.onServer || GlobalVars.autoplay || !(timeUntilMultiGame > -GlobalVars.instance.forceFailedNetgameAfter)) {
			GlobalVars.ChangeState (state.singlegame);
			if (!(timeUntilMultiGame > -GlobalVars.instance.forceFailedNetgameAfter))
				UNETClient.instance.ReconnectToGameServer ();
			StartCoroutine (StartGame ());
		} else if (GlobalVars.playerstate == state.difficultyselect) {
			GlobalVars.ChangeState (state.netlobby);
			StartCoroutine (ResetMultiItemPosition ());
		}

		transitioningState = false;
		// Input stays locked only if a single game is starting.
		controlLock = GlobalVars.playerstate == state.singlegame;
	}
	/// <summary>
	/// Resets the multiplayer countdown, then selects the song, possibly redirected to an active
	/// lobby's song.
	/// </summary>
	public IEnumerator  SelectSongPanel() {

		controlLock = true;
		transitioningState = true;
		timeUntilMultiGame = 0;

		if(InputDragSongs.usingDrag&&InputDragSongs.instance!=null)
		InputDragSongs.instance.StopWheel ();
		SoundManager.instance.PlaySFX(1, sfxclip.selectitem, 2.5f, 0.6f);
		HidePanels();
		Coroutine getCredits = null;
		// The else pairs with the online check: a logged-in player who is offline is logged out,
		// while an online one fetches credits during the select wait.
		if(HelperMethods.Decrypt(GlobalVars.playerLogin))
		if(GlobalVars.online)
			getCredits = StartCoroutine (InGameCredits.GetCredits (this));
		else
			GlobalVars.instance.Logout ();
		yield return waitForSelect;
		if(!Equals(getCredits,null)&&HelperMethods.Decrypt(GlobalVars.playerLogin))
			yield return getCredits;
	// On a server, with active lobbies and neon button 9 at 1, the selection jumps to the song
	// named before "***" in the first entry of the lobby list sorted by player count. It takes the
	// first wheel song that matches, is affordable and is selectable; if none match, selectedID is
	// unchanged.
	if (GlobalVars.onServer && GlobalVars.playerstate == state.songselect && UNETClient.instance.HasActiveGameLobbies () && InputOptions.instance.neonButtons [9] == 1) {
			string[] separators = { "***" };
			string[] tmp = UNETClient.instance.gameLobbyNamesSortedByNumPlayers [0].Split (separators, StringSplitOptions.None);
			for (int index = 0; index < songTransforms.Count; index++) {
				Transform song = songTransforms [index];
				SongInfo si = (SongInfo)song.GetComponent (typeof(SongInfo));
				if (tmp [0] == si.shortTitle.ToString () && InGameCredits.HasEnoughCredits (si.GetCreditsRequired (), HelperMethods.Decrypt (si.requiresGold), HelperMethods.Decrypt (GlobalVars.playerLogin)) && si.IsSelectable (GlobalVars.playerLevel)) {
					selectedID = ((SongItem)song.GetComponent (typeof(SongItem))).ID;
					break;
				}
			}
			// Clearing loadSongInfo makes the wait below last until ChangeSelection sets it again
			// and the new song is preloaded.
			loadSongInfo = false;
			songChangeTimeRem = 0;
			while (!loadSongInfo || !selectedSongInfo.preloaded) yield return null;
			yield return null;
		}
        // SelectSong runs while the room join below proceeds, and is waited on afterwards.
        Coroutine selectSong = StartCoroutine(SelectSong());
        
        if (!attractQueueAutoplay && GlobalVars.onServer)
		{
			MultiItemReset ();
			UNETClient.instance.JoinOrCreateRoom (SongSelect.instance.song.shortTitle.ToString ());
		}
        
        yield return selectSong;
        transitioningState = false;
        controlLock = GlobalVars.playerstate == state.singlegame;
        // The timer advances only in paid play outside attract mode.
        if (!GlobalVars.instance.freePlay && !inAttractMode)
            GlobalVars.instance.IncrementTimer();
    }

    public void OrderSongWheel(bool reload, bool doRefresh)
    {
        // MultiItemReset runs on every call, whatever the start screen.
        MultiItemReset();

        // On the Attract start screen, ordering is deferred to one coroutine at a time. A call
        // made while that coroutine is still held falls through to an immediate reorder.
        if (Equals(attractWheelCoroutine,null) && GlobalVars.startScreenType == StartScreenType.Attract) {
            attractWheelCoroutine = StartCoroutine(OrderSongWheelDelayed());
        } else {
            ResetSongItemPositions();
            RefreshSongDisplay();
            ReadHighscores();
        }
    }

    /// <summary>
    /// Polls every half second until sorting is ready, then orders the wheel. It keeps
    /// attractWheelCoroutine set for five more seconds, so calls in that window reorder
    /// immediately.
    /// </summary>
    public IEnumerator OrderSongWheelDelayed() {
        while (!SongSorting.instance.readyToOrder) {
            yield return new WaitForSeconds(0.5f);
        }
        ResetSongItemPositions();
        RefreshSongDisplay();
        ReadHighscores();
        HelperMethods.ConsoleLog("order wheel");

        yield return new WaitForSeconds(5);
        attractWheelCoroutine = null;
    }

    public IEnumerator ResetMultiItemPosition() {
        // RMIPreset counts waiting calls. For example, a second call made while the container is
        // still null lifts it to 2, decrements it back to 1 and exits, so only the first call
        // keeps waiting.
        RMIPreset++;
        while (multiplayerItemContainer == null) {
            if (RMIPreset > 1) {
                RMIPreset--;
                yield break;
            }
            yield return null;
        }
        RMIPreset = 0;
        // The container is moved to y = 0 and the panels are shown only when the lobby state is
        // still current.
        if (GlobalVars.playerstate == state.netlobby) {
            Vector3 v3 = multiplayerItemContainer.transform.position;
            v3.y = 0;
            multiplayerItemContainer.transform.position = v3;
		    ShowPanels ();
        }
    }
}

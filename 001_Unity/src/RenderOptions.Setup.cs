/*
 * Coroutines that drive a song scene from start to finish. The two timed effects, the waterfall
 * image effect and the rotating flower lights, each wait on their own in-use flag. Each then runs
 * a rise, hold and fall phase whose lengths come from the x, y and z of a Vector3, timed with
 * PreciseTime, and releases the flag at the end. The music helpers record timeAtSongStart and
 * lastGoodTime once music player 1 is playing. InitialSetup clears ready, resets counters and
 * every note, hold and connector, waits for audio and the scene, handles netgame readiness, starts
 * the music, then sets ready and launches SlowNoteLogic. SongOver clears gameplay state, saves
 * progress and loads the select scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public partial class RenderOptions : MonoBehaviour {
	public System.Collections.IEnumerator WaterfallEffect(int textureType, float[] @params, Vector3 duration) {
		// Polls each frame while another call holds the effect, so overlapping requests run one
		// after another instead of writing the same component at once.
		while (waterfallEffectInUse) { yield return null; }
		waterfallEffectInUse = true;
		waterfallEffect.enabled = true;
		if (textureType < waterfallTextures.Length) {
			waterfallEffect.waterTexture = waterfallTextures[textureType];
		} else {
			waterfallEffect.waterTexture = waterfallTextures[0];
		}
		waterfallEffect.ShiftAmount = @params[0];
		waterfallEffect.WaterMultipler = @params[1];
		waterfallEffect.WaterMotion.x = @params[2];
		waterfallEffect.WaterMotion.y = @params[3];
		waterfallEffect.waterStriat = @params[4];
		var timeAtStart = PreciseTime.time;
		double computedValue;
		// Rise phase: waterTop moves from -3 to 0 over duration.x seconds. For example, with x = 2
		// and 0.5 s elapsed, the fraction is 0.25 and waterTop is -2.25. The phase is skipped when
		// x is 0 or less.
		if (duration.x > 0) {
			while (PreciseTime.time - timeAtStart < duration.x) {
				computedValue = (PreciseTime.time - timeAtStart) / duration.x;
				waterfallEffect.waterTop = Mathf.Lerp(-3, 0, (float)computedValue);
				yield return null;
			}
		}
		timeAtStart = PreciseTime.time;
		// Forcing 0 here means a skipped or cut-short rise still holds at the resting level for
		// duration.y seconds.
		waterfallEffect.waterTop = 0;
		while (PreciseTime.time - timeAtStart < duration.y) {
			yield return null;
		}
		if (duration.z > 0) {
			timeAtStart = PreciseTime.time;
			while (PreciseTime.time - timeAtStart < duration.z) {
				// The fraction counts down from 1 to 0, so Lerp(3, 0, ...) moves waterTop from 0
				// up to 3. For example, with z = 2 and 0.5 s elapsed, the fraction is 0.75 and
				// waterTop is 0.75.
				computedValue = 1 - ((PreciseTime.time - timeAtStart) / duration.z);
				waterfallEffect.waterTop = Mathf.Lerp(3, 0, (float)computedValue);
				yield return null;
			}
		}
		// With no fall phase, waterTop is left at the hold value of 0 before the effect is turned
		// off.
		if (duration.z <= 0) {
			waterfallEffect.waterTop = 0;
		}
		waterfallEffect.enabled = false;
		waterfallEffectInUse = false;
	}

	/// <summary>
	/// Uses fixed values of 90 degrees per second for rotation and 8 for peak intensity.
	/// </summary>
	public System.Collections.IEnumerator FlowerEffect(Color color, Vector3 duration) {
		var rotationSpeed = 90f;
		var fadeInIntensity = 8f;
		double computedValue;
		var timeAtStart = PreciseTime.time;
		while (flowerLightsInUse) { yield return null; }
		flowerMasterLight.SetActive(true);
		flowerLightsInUse = true;
		for (var i = 0; i < flowerLights.Length; i++) {
			// A black or fully transparent color picks a random color per light, passed through
			// Lights.BrightestColors. Any other color is shared by all lights.
			if (color == new Color(0, 0, 0, 0) || color == Color.black) {
				Color colorFront = new Color();
				colorFront.a = 1;
				colorFront.r = Random.Range(0f, 1f);
				colorFront.g = Random.Range(0f, 1f);
				colorFront.b = Random.Range(0f, 1f);
				flowerLightLights[i].color = Lights.instance.BrightestColors(colorFront);
			} else {
				flowerLightLights[i].color = color;
			}
		}
		if (duration.x > 0) {
			while (PreciseTime.time - timeAtStart < duration.x) {
				computedValue = (PreciseTime.time - timeAtStart) / duration.x;
				for (var i = 0; i < flowerLights.Length; i++) {
					// Only lights whose Light component is enabled spin, but every light's
					// intensity is still set. The rotation is scaled by deltaTime, so the speed
					// does not depend on frame rate.
					if (flowerLightLights[i].enabled) {
						flowerLights[i].Rotate(transform.forward, (float)(rotationSpeed * PreciseTime.deltaTime));
					}
					// Intensity ramps from 0 to 8. For example, with x = 4 and 1 s elapsed, the
					// fraction is 0.25 and the intensity is 2.
					flowerLightLights[i].intensity = Mathf.Lerp(0, fadeInIntensity, (float)computedValue);
				}
				yield return null;
			}
		}
		timeAtStart = PreciseTime.time;
		while (PreciseTime.time - timeAtStart < duration.y) {
			for (var i = 0; i < flowerLights.Length; i++) {
				if (flowerLightLights[i].enabled) {
					flowerLights[i].Rotate(transform.forward, (float)(rotationSpeed * PreciseTime.deltaTime));
				}
				flowerLightLights[i].intensity = fadeInIntensity;
			}
			yield return null;
		}
		if (duration.z > 0) {
			timeAtStart = PreciseTime.time;
			while (PreciseTime.time - timeAtStart < duration.z) {
				computedValue = (PreciseTime.time - timeAtStart) / duration.z;
				for (var i = 0; i < flowerLights.Length; i++) {
					if (flowerLightLights[i].enabled) {
						flowerLights[i].Rotate(transform.forward, (float)(rotationSpeed * PreciseTime.deltaTime));
					}
					// The fall phase mirrors the rise and takes intensity from 8 back to 0 over
					// duration.z.
					flowerLightLights[i].intensity = Mathf.Lerp(fadeInIntensity, 0, (float)computedValue);
				}
				yield return null;
			}
		}
		// Deactivating the master light and clearing the flag lets a waiting FlowerEffect call go
		// ahead.
		flowerMasterLight.SetActive(false);
		flowerLightsInUse = false;
	}

	/// <summary>
	/// Starts playback on music player 1 and aligns the sample counter with the player's current
	/// time.
	/// </summary>
	System.Collections.IEnumerator PlayMusicAfterSceneLoad() {
		GlobalVars.instance.HideLoadingScreenCRT();
		SoundManager.instance.PlayMusic(1);
		SetTimeSamples(SoundManager.instance.musicPlayer[1].time);
		// Playback may not begin on the same frame as the request, so the clock is anchored only
		// once the player reports it is playing.
		while (!SoundManager.instance.musicPlayer[1].isPlaying) {
			yield return null;
		}
		// Subtracting the player time backdates the start, as the seek below does.
		timeAtSongStart = PreciseTime.time - SoundManager.instance.musicPlayer[1].time;
		lastGoodTime = timeAtSongStart;
	}

	/// <summary>
	/// Seeks player 1 to musicProgress seconds but does not start playback itself. It waits until
	/// the player is playing, then anchors the song clock to the requested position.
	/// </summary>
	System.Collections.IEnumerator MoveMusicToProgress(double musicProgress) {
		SoundManager.instance.musicPlayer[1].time = (float)musicProgress;
		SetTimeSamples(musicProgress);
		while (!SoundManager.instance.musicPlayer[1].isPlaying) {
			yield return null;
		}
		// For example, if PreciseTime.time is 50 and musicProgress is 12, timeAtSongStart becomes
		// 38.
		timeAtSongStart = PreciseTime.time - musicProgress;
		lastGoodTime = timeAtSongStart;
	}

	System.Collections.IEnumerator InitialSetup() {		
		// Stops any SlowNoteLogic left from an earlier run, so a restart does not leave two copies
		// running. A new copy is started only at the end of this setup.
		if (slowNoteLogicRoutine != null) {
			StopCoroutine(slowNoteLogicRoutine);
			slowNoteLogicRoutine = null;
		}
		ready = false; //Prevent attempts to do things while we're setting up the song
		timeAtSongStart = 0;
		InputOptions.instance.SetInputTiming();
		InputOptions.instance.buttonLogNext = 0;
		effectLastParsed = 0;
		beatsElapsed = 0;
		beatsElapsedExact = 0;
		secondsElapsed = 0;
		secondsElapsedExact = secondsElapsed;
		secondsElapsedVisual = secondsElapsed;
		timeSamples = 0;
		lastTimeSamples = 0;
		nextNote = 0;
		nextHold = 0;
		nextDummy = 0;
		Notefield.instance.nextNoteID = 0;
		Notefield.instance.nextHoldID = 0;
		Notefield.instance.nextConnectorID = 0;
		Notefield.lastNoteTime = new float[Notefield.notePanels];
		Notefield.lastHoldTime = new float[Notefield.notePanels];
		Notefield.lastConnectorTime = new float[Notefield.notePanels];
		videoLightPulseRateDefault = 2.0f;
		worldLightPulseRateDefault = 1.0f;
		skyLightPulseRateDefault = 1.0f;
		videoScreenColorInitial = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		videoScreenIntensityInitial = 4.0f;
		glitchEffect.enabled = false;
		pixelateEffect.enabled = false;
		dubstepEffect.enabled = false;
		sepiaGrayEffect.enabled = false;
		waterfallEffect.enabled = false;
		warpEffect.enabled = false;
		currentDifficultyIndex = firstDifficultyIndex;
		for (var noteCur = 0; noteCur < Notefield.noteInfo.Count; noteCur++) Notefield.noteInfo[noteCur].com.hit = false;
		Evaluation.instance.ClearScores();
		for (var score = 0; score < song.highScore.Length; score++) if (song.highScore[score] > Evaluation.instance.newHighScore) Evaluation.instance.newHighScore = song.highScore[score];
		// The music offset in seconds is converted to beats by multiplying by bpm / 60. For
		// example, an offset of 0.5 s at 120 bpm starts the counters one beat in.
		beatsElapsed += song.musicOffset * (song.bpm / 60);
		beatsElapsedExact += song.musicOffset * (song.bpm / 60);
		secondsElapsed += song.musicOffset;
		secondsElapsedExact += song.musicOffset;
		secondsElapsedVisual += song.musicOffset;
		life = GlobalVars.instance.lifeMaximum;
		respawn = true;
		firstRespawn = true;
		// In a replay the evaluation UI and touch input select are shown and the header is hidden.
		// In normal play it is the other way round.
		if (GlobalVars.replay) {
			evaluationUI.SetActive(true);
			touchInputSelect.SetActive(true);
			UpdateCamera();
			Notefield.currentDifficulty = firstDifficulty;
			headerObject.SetActive(false);
		} else {
			evaluationUI.SetActive(false);
			headerObject.SetActive(true);
			touchInputSelect.SetActive(false);
			// When enabled, FPS recording is started five seconds later by method name through
			// Invoke.
			if (GlobalVars.debugRecordGameFPS) Invoke("StartRecordGameFPS", 5f);
		}
		// With no notes the walk starts at the holds.
		var noteHasBeenSwitched = Notefield.noteInfo.Count == 0;
		var connectorHasBeenSwitched = false;
		var totalItems = noteHasBeenSwitched ? Notefield.holdInfo.Count : Notefield.noteInfo.Count;
		var checkEach = noteHasBeenSwitched ? Notefield.holdInfo : Notefield.noteInfo;
		var currentForm = noteHasBeenSwitched ? noteform.hold : noteform.note;
		// One index walks three lists in turn: notes, then holds, then connectors. noteComGR is
		// read from the list that matches currentForm, while transforms come from checkEach, so
		// the two must be switched together at each change.
		for (var i = 0; i < totalItems; i++) {
			//Snap every note, hold and connector to its spawn position and rotation: to be updated by UpdateNoteDisplay() as the song ticks.
			if (currentForm == noteform.note) noteComGR = Notefield.noteInfo[i].com;
			else if (currentForm == noteform.hold) noteComGR = Notefield.holdInfo[i].com;
			else noteComGR = Notefield.connectInfo[i].com;
			noteComGR.loaded = false;
			noteComGR.Awake();
			checkEach[i].trans.parent = null; //Set parent to null before changing the position and rotation
			checkEach[i].trans.position = noteComGR.firstPosition;
			checkEach[i].trans.rotation = noteComGR.firstRotation;
			checkEach[i].trans.parent = notesRemaining; //Set parent back
			noteComGR.exploded = false;
			noteComGR.failNote = false;
			noteComGR.missed = false;
			noteComGR.earlyLate = false;
			noteComGR.hit = false;
			noteComGR.perfect = false;
			noteComGR.passedBeat = false;
			noteComGR.perfectFrame = false;
			noteComGR.passedPerfect = false;
			noteComGR.inaccuracy = 0;
			noteComGR.lastPosition = 0;
			noteComGR.notInDifficulty = false;
			// NoteStart runs after every flag and measure above has been cleared, so it sees the
			// item in its fresh state.
			noteComGR.NoteStart();
			// On the last index of a list, the walk moves to the next list. After connectors it
			// ends, and an empty connector list also ends the loop because totalItems becomes 0.
			if (i == totalItems - 1) {
				if (noteHasBeenSwitched == false) {
					noteHasBeenSwitched = true;
					checkEach = Notefield.holdInfo;
					currentForm = noteform.hold;
					// An empty hold list ends the pass here: connectors only come between hold notes.
					if (checkEach.Count == 0 || checkEach[0] == null) {
						break;
					}
				} else if (connectorHasBeenSwitched == false) {
					connectorHasBeenSwitched = true;
					checkEach = Notefield.connectInfo;
					currentForm = noteform.connector;
				} else {
					break;
				}
				i = -1; //This is because it will increment to 0 at the end of this iteration, thus avoiding a skipped note
				totalItems = checkEach.Count;
			}
		}
		// A second walk over the same three lists calls CullTripleDuplicates. It runs only after
		// the first walk has reset every item.
		noteHasBeenSwitched = Notefield.noteInfo.Count == 0;
		connectorHasBeenSwitched = false;
		totalItems = noteHasBeenSwitched ? Notefield.holdInfo.Count : Notefield.noteInfo.Count;
		checkEach = noteHasBeenSwitched ? Notefield.holdInfo : Notefield.noteInfo;
		currentForm = noteHasBeenSwitched ? noteform.hold : noteform.note;
		for(var i = 0; i < totalItems; i++) {	
			if (currentForm == noteform.note) noteComGR = Notefield.noteInfo[i].com;
			else if (currentForm == noteform.hold) noteComGR = Notefield.holdInfo[i].com;
			else noteComGR = Notefield.connectInfo[i].com;
			noteComGR.CullTripleDuplicates();
			if (i == totalItems - 1) {
				if (noteHasBeenSwitched == false) {
					noteHasBeenSwitched = true;
					checkEach = Notefield.holdInfo;
					currentForm = noteform.hold;
					if (checkEach.Count == 0 || checkEach[0] == null) {
						break;
					}
				} else if (connectorHasBeenSwitched == false) {
					connectorHasBeenSwitched = true;
					checkEach = Notefield.connectInfo;
					currentForm = noteform.connector;
				} else {
					break;
				}
				i = -1; //This is because it will increment to 0 at the end of this iteration, thus avoiding a skipped note
				totalItems = checkEach.Count;
			}
		}

		while (SoundManager.instance.musicPlayer[1].clip == null //The music hasn't been assigned
		|| SoundManager.instance.musicPlayer[1].clip.loadState != AudioDataLoadState.Loaded //The music hasn't finished loading
		|| GlobalVars.audioSystemReady == false) { //The audio system isn't ready
			yield return null; //One frame delay to prevent freezing
		}
		// Also waits for preheatScene, which this coroutine never sets, so it must be set by other
		// code.
		while (!preheatScene) {
			yield return null;
		}
		// In a netgame, the ready message is sent up to 10 times, 0.5 s apart. It stops as soon as
		// music player 1 starts playing, so the wait is at most about 5 seconds.
		if (GlobalVars.playerstate == state.netgame && GlobalVars.netGameCom != null) {
			var playerReadyctr = 0;
			if (GlobalVars.replay) {
				if (GlobalVars.netGameCom.ShouldSyncMusic()) {
					while (!SoundManager.instance.musicPlayer[1].isPlaying && playerReadyctr < 10) {
						UNETClient.instance.SendPlayerReady(GlobalVars.netGameCom.serverGameID, GlobalVars.netPlayerCom.connectionID);
						playerReadyctr++;
						yield return new WaitForSeconds(0.5f);
					}
				} else {
					UNETClient.instance.SendPlayerReady(GlobalVars.netGameCom.serverGameID, GlobalVars.netPlayerCom.connectionID);
					//When the room has more than two players, let the server choose when to start whenever a player sets their ready status to true.
				}
			} else {
				StartCoroutine(GlobalVars.instance.ShowLoadingScreen(LoadScreenType.Multiplayer));
				while (!SoundManager.instance.musicPlayer[1].isPlaying && playerReadyctr < 10) {
					UNETClient.instance.SendPlayerReady(GlobalVars.netGameCom.serverGameID, GlobalVars.netPlayerCom.connectionID);
					playerReadyctr++;
					yield return new WaitForSeconds(0.5f);
				}
				//When the room has more than two players, let the server choose when to start whenever a player sets their ready status to true.
			}
			// If the music still has not started, a non-replay game drops to single-player and
			// leaves the room. In both cases the music is then started locally.
			if (!SoundManager.instance.musicPlayer[1].isPlaying) { //Attempt to re-sync
				Debug.Log("Netgame timed out. Force-starting song.");
				if (!GlobalVars.replay) {
					GlobalVars.ChangeState(state.singlegame);
					UNETClient.instance.LeaveRoom();
				}
				yield return StartCoroutine(StartMusic());
			}
		} else {
			yield return StartCoroutine(StartMusic());
		}
		
		//Reset speed multiplier
		SongOptions.instance.speedCurrentMultiplier = SongOptions.instance.speedNewMultiplier;
		SongOptions.instance.speedLastMultiplier = SongOptions.instance.speedNewMultiplier;
		
		ready = true; //Nows we're ready for gameplay.
		// SlowNoteLogic is launched only after ready is true, and its handle is kept so the next
		// setup can stop it.
		slowNoteLogicRoutine = StartCoroutine(SlowNoteLogic());
	}

	System.Collections.IEnumerator SongOver() {
		// Wait for last frame finish.
		yield return new WaitForEndOfFrame();

		// Hide the song title and high score.
		GlobalVars.instance.gameplayTitleLabel.gameObject.SetActive(false);
		GlobalVars.instance.gameplayHighScoreLabel.gameObject.SetActive(false);

		// Clears the replay flag, notes, pooled objects and post-song scores before the results
		// flow.
		GlobalVars.replay = false;
		Notefield.instance.Clear();
		NoteObjectPools.Cleanup();
		Evaluation.instance.ClearScoresPost();
		GlobalVars.playerDifficulty = 0;
		GlobalVars.playerDifficultyCategory = 0;
		// Autoplay runs never save a score, and savedGame blocks a second save. Autoplay is only
		// switched off after this check, so its value at song end decides.
		if (!GlobalVars.autoplay && !savedGame) {
			Communications.instance.StartSaveScore();
			savedGame = true; //Don't do this twice!
		}
		if (startedInProMode) {
			GlobalVars.instance.proMode = true;
			GlobalVars.instance.ShowMods();
		}

		// Turn off autoPlay just before results screen.
		if (GlobalVars.autoplay) GlobalVars.autoplay = false;
		GlobalVars.instance.UpdateCounters();
		// Coins and arcade credits are written under temporary keys and saved to disk before a
		// possible reboot.
		SaveData.SetInt("temp-coins", GlobalVars.coins);
		SaveData.SetInt("temp-credits", InGameCredits.ArcadeCredits);
		SaveData.Save();

		// Check if application update is pending, in which case force a reboot.
		if (SaveData.HasKey("temp-updatepending") && SaveData.GetInt("temp-updatepending") == 1) {
			Reboot();
		} else if (GlobalVars.instance.loadsSinceStartup >= GlobalVars.instance.loadsUntilReload) {
			Reboot();
		}

		if (GlobalVars.playerstate == state.netgame) UNETClient.instance.LeaveRoom();

		// Sets quitting before receptors are destroyed and assets are unloaded.
		quitting = true;

		DestroyReceptors();
		Resources.UnloadUnusedAssets();
		// Unload song-specific assets.
		if (AssetLoader.instance != null) AssetLoader.instance.UnloadAllSongSpecificData(true);

		// Unless the service button was pressed, go back through the loading screen
		if (!InputOptions.serviceButtonPressed) {
			// Both scene loads are skipped when the service button was pressed.
			SceneManager.LoadScene(HelperConsts.TRANSITION_SCENE);
			SceneManager.LoadScene(HelperConsts.SELECT_SCENE);
		}
	}
}

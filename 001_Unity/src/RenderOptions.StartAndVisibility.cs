/*
 * Places the notes, holds and connectors on the rotating note wheel and runs the coroutines that
 * set up a song and pulse the wheel lights. CheckNoteVisibility is called with a note kind and
 * index. It turns the time left before that note into an angle on the wheel, then uses the angle
 * to switch the note on, give it a display, add to the per-frame polygon count, lower its LOD and
 * mesh detail, and record when it passes. The fields noteSecond, noteObject, noteComCNV and
 * thisNoteTrans are shared scratch state that each call overwrites. Start loads the song, lights,
 * UI, audio, speed and scoring in a fixed order, sets startReady and then awaits GameplayReset.
 */
using System.Collections;
using UnityEngine;

public partial class RenderOptions : MonoBehaviour {
	/// <summary>
	/// When ni is past the end of the chosen list, only noteObject is set to null. noteSecond,
	/// noteComCNV and thisNoteTrans keep the previous call's values, and the angle and pass steps
	/// below run on them. A kind other than the three listed leaves all four fields unchanged.
	/// </summary>
	public virtual void CheckNoteVisibility(noteform nf, int ni) {
		if (nf == noteform.note)
			if (Notefield.noteInfo.Count > ni) {
				noteSecond = Notefield.noteInfo[ni].com.existOnSec;
				noteObject = Notefield.noteInfo[ni].trans.gameObject;
				noteComCNV = Notefield.noteInfo[ni].com;
				thisNoteTrans = Notefield.noteInfo[ni].trans;
			} else {
				noteObject = null;
			}
		else
			if (nf == noteform.hold)
			if (Notefield.holdInfo.Count > ni) {
				noteSecond = Notefield.holdInfo[ni].com.existOnSec;
				noteObject = Notefield.holdInfo[ni].trans.gameObject;
				noteComCNV = Notefield.holdInfo[ni].com;
				thisNoteTrans = Notefield.holdInfo[ni].trans;
			} else {
				noteObject = null;
			}
		else
			if (nf == noteform.connector)
			if (Notefield.connectInfo.Count > ni) {
				noteSecond = Notefield.connectInfo[ni].com.existOnSec;
				noteObject = Notefield.connectInfo[ni].trans.gameObject;
				noteComCNV = Notefield.connectInfo[ni].com;
				thisNoteTrans = Notefield.connectInfo[ni].trans;
			} else {
				noteObject = null;
			}
		// Seconds until the note reaches the beat point, measured from the first beat and shifted
		// by the video offset. Example: a note at 10 s, with 8 s elapsed and a first beat of 0.5
		// s, leaves 1.5 s.
		noteSecondsLeft = (float)(noteSecond - (secondsElapsedExact + firstBeatInSeconds));
		noteSecondsLeft += GlobalVars.instance.videoOffset;
		// Seconds left times degrees per second times the speed magnitude, with the magnitude
		// capped at 4, so a reversed speed gives the same angle. Example: 4 s per revolution gives
		// 90 degrees a second, and 1.5 s × 90 × 2 = 270 degrees.
		visibleAngle = noteSecondsLeft * (360 / Notefield.instance.secsPerRevolution) * Mathf.Min(Mathf.Abs(SongOptions.instance.speedCurrentMultiplier), 4.0f);
		noteComCNV.visibleAngle = visibleAngle;
		noteComCNV.UpdateSortOrder(visibleAngle);
		// Once polysThisFrame reaches polysMax, no further notes or holds are switched on this
		// frame. Connectors are exempt.
		maxNotesReached = polysThisFrame >= polysMax;
		if (nf == noteform.connector) maxNotesReached = false;
		// A note shows only while its angle lies inside the visible window and it still sits under
		// notesRemaining rather than another container. Its time must also lie beyond the
		// difficulty-change timer, and it must not be out of difficulty, exploded or missed.
		if (visibleAngle <= visibleDownAngleMax && visibleAngle >= visibleDownAngleMin && noteObject != null && maxNotesReached == false && thisNoteTrans.parent == notesRemaining && noteSecond > secondsElapsedExact + difficultyDownTimer && noteComCNV.notInDifficulty == false && noteComCNV.exploded == false && noteComCNV.missed == false) {
			// The note is switched on and AnimateNote runs only on the call where it first becomes
			// active.
			if (noteObject.activeSelf == false) {
				noteObject.SetActive(true);
				AnimateNote(nf, ni);
			}
			// No display is fetched until elapsed time plus difficultyDownTimer reaches the song's
			// music offset.
			if (noteComCNV.displayNote == null && !( secondsElapsedExact + difficultyDownTimer < song.musicOffset)) noteComCNV.GetNoteDisplay();
			// While the counters show notes or holds still lacking displays, the first exploded
			// entry in the matching list is force-deactivated and this note asks for a display
			// again.
			if (notesWithoutDisplays > 0 && explodedNotesWithDisplays.Count > 0) {
				explodedNotesWithDisplays[0].ForceDeactivateNote();
				noteComCNV.GetNoteDisplay();
			}
			if (holdsWithoutDisplays > 0 && explodedHoldsWithDisplays.Count > 0) {
				explodedHoldsWithDisplays[0].ForceDeactivateNote();
				noteComCNV.GetNoteDisplay();
			}
			// These in-progress counters rise once per call for each note or hold still without a
			// display. Connectors are not counted.
			if (noteComCNV.displayNote == null) {
				if (nf == noteform.note)
					notesWithoutDisplaysInProgress++;
				else
					if (nf == noteform.hold) holdsWithoutDisplaysInProgress++;
			}
			// Only notes that hold a display add to the polygon budget, at the cost set for their
			// kind.
			if (noteComCNV.displayNote != null)
				if (nf == noteform.note)
					polysThisFrame += polysNote;
				else
					if (nf == noteform.hold)
					polysThisFrame += polysHold;
				else
					polysThisFrame += polysConnector;
			// "a >= b == false" means a < b. lodSet only ever decreases here, to lodMin, lodMin+1
			// or lodMin+2. Example: with lodMin 0, x 30, y 60 and angle 50, a note at lodSet 2
			// drops to 1.
			if (visibleAngle >= noteLODAngle.x == false && noteComCNV.lodSet > 0 + GlobalVars.instance.lodMin) {
				noteComCNV.lodSet = 0 + GlobalVars.instance.lodMin;
				if (noteComCNV.displayNote != null) noteComCNV.displayNote.ForceLOD( noteComCNV.lodSet );
			} else
				if (visibleAngle >= noteLODAngle.y == false && noteComCNV.lodSet > 1 + GlobalVars.instance.lodMin) {
				noteComCNV.lodSet = 1 + GlobalVars.instance.lodMin;
				if (noteComCNV.displayNote != null) noteComCNV.displayNote.ForceLOD( noteComCNV.lodSet );
			} else
				if (visibleAngle >= noteLODAngle.z == false && noteComCNV.lodSet > 2 + GlobalVars.instance.lodMin) {
				noteComCNV.lodSet = 2 + GlobalVars.instance.lodMin;
				if (noteComCNV.displayNote != null) noteComCNV.displayNote.ForceLOD( noteComCNV.lodSet );
			}
			// Same pattern for mesh detail. noteDistance is set lower only when its integer value
			// is above the threshold, and ChangeNote runs only on those calls.
			if (visibleAngle >= noteMeshAngle.x == false && (int)noteComCNV.noteDistance > 0) {
				noteComCNV.noteDistance = NoteDistance.front;
				noteComCNV.ChangeNote();
			} else
				if (visibleAngle >= noteMeshAngle.y == false && (int)noteComCNV.noteDistance > 1) {
				noteComCNV.noteDistance = NoteDistance.fronttop;
				noteComCNV.ChangeNote();
			} else
				if (visibleAngle >= noteMeshAngle.z == false && (int)noteComCNV.noteDistance > 2) {
				noteComCNV.noteDistance = NoteDistance.reartop;
				noteComCNV.ChangeNote();
			}
		}
		// This runs whether or not the note is visible. passedBeat ensures IncrementNotesPassed
		// fires once per note. Unhit, unmissed failNote notes and holds are added to the
		// evaluation totals, but connectors are not.
		if (noteSecondsLeft < 0) {
			if (noteComCNV.passedBeat == false) {
				noteComCNV.passedBeat = true;
				Notefield.instance.IncrementNotesPassed(nf, ni);
				if (nf != noteform.connector && noteComCNV.failNote && noteComCNV.missed == false && noteComCNV.hit == false)
					if (nf == noteform.note)
						Evaluation.nonholdsTotal++;
					else
						Evaluation.holdsTotal++;
			}
		}
		// A note beyond the far edge of the window marks the last index to process as one before
		// it (ni 42 gives 41) and is switched off.
		if (visibleAngle > visibleDownAngleMax) {
			if (nf == noteform.note)
				lastNote = ni - 1;
			else
				if (nf == noteform.hold)
				lastHold = ni - 1;
			else
					if (nf == noteform.connector) lastDummy = ni - 1;
			if (noteObject.activeSelf == true) noteObject.SetActive(false);
		}
	}

	/// <summary>
	/// Coroutine that awaits each loading stage in turn, so later steps can rely on the song data,
	/// notefield and music clip already being loaded.
	/// </summary>
	public virtual IEnumerator Start() {
		LoadScripts();
		// The global music offset is added to the song's offset on each run of Start.
		song.musicOffset += GlobalVars.instance.musicOffset;
		StartCoroutine(SoundManager.instance.RestartSoundSystem());
		SoundManager.instance.RestoreEQ();
		evaluationUI.SetActive(true);
		flowerMasterLight.SetActive(false);
		SetActiveFlowerLights((SongOptions.instance.speedNewMultiplier < 0));
		worldSpinSpeed = GlobalVars.instance.worldSpinSpeed;
		worldSpinSpeedInitial = GlobalVars.instance.worldSpinSpeed;
		// Keeps each scene light's starting colour and intensity. In low quality mode, index 5 is
		// read next, so at least six lights are needed then.
		sceneLightsColorInitial = new Color[sceneLights.Length];
		sceneLightsIntensityInitial = new float[sceneLights.Length];
		for (int i = 0; i < sceneLights.Length; i++) {
			Color nc;
			nc = sceneLights[i].color;
			sceneLightsColorInitial[i] = nc;
			sceneLightsIntensityInitial[i] = sceneLights[i].intensity;
		}
		videoScreenColorInitial = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		if (GlobalVars.instance.lowQuality) worldWheelRenderer.sharedMaterial.color = sceneLightsColorInitial[5];
		skyboxRenderer.sharedMaterial.color = skyboxColorInitial;
		skyboxMoveSpeedInitial = skyboxMoveSpeed;
		Assets.usingGenericVideo = true;
		videoMaterial = videoMaterials[1];
		GameplayGUI.instance.laneFlashAlpha = GlobalVars.instance.laneFlashAlpha;
		GlobalVars.instance.mobilePauseIcons[0].SetActive(true);
		GlobalVars.instance.mobilePauseIcons[1].SetActive(false);
		GlobalVars.instance.mobilePauseText.SetActive(false);
		AdController.ToggleTapjoyConnection(false);
		Software.instance.SetupMobileUI();
		touchInput3key.SetActive(false);
		touchInput5key.SetActive(false);
		touchInputWorldspace.SetActive(false);
		GameplayGUI.instance.SetOnScreenController(false);
		GameplayGUI.instance.loadingScreen.gameObject.SetActive(true);
		LoadingScreenController.HideScreen();
		// Fades out, shows the loading screen with the banner or the test pattern, then fades back
		// in before loading the data.
		yield return StartCoroutine(Fader.instance.WaitForFadeOut());
		string errorString = Lang.Str("mob_error_title") + "\n" + Lang.Str("mob_error_download") + "\n" + Lang.Str("mob_error_taptocontinue");
		LoadingScreenController.SetScreenInfo((song.banner != null) ? song.banner : Assets.instance.testPattern, song.artist.ToString(), song.GetLongTitle(), song.bio.ToString(), Software.menuAtTop, errorString);
		LoadingScreenController.ShowScreen();
		GlobalVars.instance.mobileCancelButton.gameObject.SetActive(true);
		yield return StartCoroutine(Fader.instance.WaitForFadeIn());
		StartCoroutine(UpdateLoadingScreen());
		yield return StartCoroutine(Assets.instance.LoadSongData());
		// After a load error this waits for a tap before exiting. Setup then ends here.
		if (Assets.errorLoading) {
			while (LoadingScreenController.instance.GetInputRecieved() == false) {
				LoadingScreenController.instance.ShowErrorText();
				yield return null;
			}
			StartCoroutine(ForceExitGameplayLevel());
			yield break;
		}
		// The flag is cleared before the credit check so that only this check's result counts.
		// ForceExitGameplayLevel is started without ending this coroutine.
		InGameCredits.CreditCheckFailed = false;
		yield return StartCoroutine(GlobalVars.instance.AcceptCredit());
		if (InGameCredits.CreditCheckFailed) StartCoroutine(ForceExitGameplayLevel());
		decompressionProgress = 1;
		if (GlobalVars.instance.proMode) startedInProMode = true;
		timeErrorThreshold = 0.1f;
		timingMethodErrorsAllowed = 5;
		// Autoplay without the hidden message runs as a demo that AbortDemo ends after 30 seconds.
		if (GlobalVars.autoplay && !GlobalVars.instance.hideAutoplayMessage) {
			Invoke("AbortDemo", 30.0f);
			attractMode = true;
		}
		sampleTimings = new int[10];
		Communications.instance.ResetLastGameParams();
		// Clearing Length reuses the builders. The title joins supertitle, title and subtitle,
		// with a space added only where a part is present, so an empty supertitle with title A and
		// subtitle B gives "A B".
		songArtist.Length = 0;
		songArtist.Append(song.artist);
		songTitleShort.Length = 0;
		songTitleShort.Append(song.shortTitle);
		songTitle.Length = 0;
		if (!string.IsNullOrEmpty(song.supertitle.ToString())) {
			songTitle.Append(song.supertitle.ToString());
			songTitle.Append(" ");
		}
		songTitle.Append(song.title.ToString());
		if (!string.IsNullOrEmpty(song.subtitle.ToString())) {
			songTitle.Append(" ");
			songTitle.Append(song.subtitle.ToString());
		}
		while (GameplayGUI.instance == null) yield return null;
		// The loops above it wait a frame at a time until each GUI instance exists before setting
		// its title.
		GameplayGUI.instance.SetTitleAndArtist();
		while (EvaluationGUI.instance == null) yield return null;
		EvaluationGUI.instance.SetTitleAndArtist();
		if (HelperMethods.Decrypt(GlobalVars.playerLogin)) GlobalVars.instance.playerLogoutPrompt.SetActive(false);
		InputOptions.instance.SetTapRate(song.bpm);
		GlobalVars.instance.loadsSinceStartup++;
		InputOptions.instance.ClearGameplayButtons();
		InputOptions.instance.ClearButtonLogs();
		noteRoller = GameObject.Find("NoteRoller");
		// Not in triple mode uses the hard recess, and triple mode uses the beginner recess.
		receptorRecess = (GlobalVars.instance.tripleMode == false) ? receptorRecessHard : receptorRecessBeginner;
		MakeReceptors();
		// The notefield is written only after the song file loads, and the object pools are set up
		// after that.
		yield return StartCoroutine(translate.LoadSong(song.songFile.ToString(), null, false, false));
		yield return StartCoroutine(translate.WriteNotefield());
		NoteObjectPools.Setup();
		writeNoteFieldProgress = 1.0f;
		// All four note containers go under "Notes". CheckNoteVisibility shows a note only while
		// it is parented to notesRemaining.
		Transform parentTrans = GameObject.Find("Notes").transform;
		notesFired.parent = parentTrans;
		notesMissed.parent = parentTrans;
		notesDifficulty.parent = parentTrans;
		notesRemaining.parent = parentTrans;
		world[0].Rotate(Vector3.back, 24);
		while (song.music == null || song.music.loadState != AudioDataLoadState.Loaded) yield return null;
		// After the song clip has loaded, it is handed to music player 1, and the frequency is
		// read only once that player's clip reports Loaded.
		StartCoroutine(SoundManager.instance.LoadMusic(song.music, 1));
		while (SoundManager.instance.musicPlayer[1].clip.loadState != AudioDataLoadState.Loaded) yield return null;
		musicFrequency = SoundManager.instance.musicPlayer[1].clip.frequency;
		EvaluationGUI.instance.GetAudioTime();
		SetSamples();
		// Samples per pulse beat: 44100 Hz over a pulseBeatLength of 4 gives 11025.
		pulseBeatLengthSample = musicFrequency / pulseBeatLength;
		// One beat at the first BPM entry. At 120 BPM that is 0.5 s, the offset
		// CheckNoteVisibility adds to elapsed time.
		firstBeatInSeconds = 1f / (song.bpms[0, 1] / 60f);
		if (GlobalVars.instance.miniMode) {
			float tz;
			tz = trackObject.transform.localScale.z * Notefield.instance.notePanelScaleMini;
			Vector3 ts;
			ts = trackObject.transform.localScale;
			ts.z = tz;
			trackObject.transform.localScale = ts;
		}
		// The speed starts at the default, may be raised but never lowered by the auto setting,
		// and is replaced by a nonzero player speed. Example: difficulty 50 gives 5 × 0.25 = 1.25.
		SongOptions.instance.speedNewMultiplier = GlobalVars.instance.defaultNoteSpeed;
		if (GlobalVars.instance.autoSpeedSetting) {
			float autoSpeed;
			autoSpeed = Mathf.Round(Notefield.currentDifficultyDisplayed / 10) * 0.25f;
			if (autoSpeed > SongOptions.instance.speedNewMultiplier) SongOptions.instance.speedNewMultiplier = autoSpeed;
		}
		if (GlobalVars.playerNoteSpeed != 0) SongOptions.instance.speedNewMultiplier = GlobalVars.playerNoteSpeed;
		// A negative speed means reversed play, which also switched the flower lights earlier.
		if (SongOptions.instance.speedNewMultiplier < 0) InputOptions.instance.RedrawStage();
		SetReceptorColors();
		if (string.IsNullOrEmpty(playerName)) playerName = defaultPlayerName;
		firstDifficulty = Notefield.currentDifficulty;
		firstDifficultyIndex = Notefield.instance.diffSelections.IndexOf(firstDifficulty);
		// A difficulty missing from the selection list falls back to the last entry.
		if (firstDifficultyIndex < 0) firstDifficultyIndex = Notefield.instance.diffSelections.Count - 1;
		currentDifficultyIndex = firstDifficultyIndex;
		// Example: 12 holds scored every 4 notes with a hold score of 100 gives a best score of
		// 300.
		Evaluation.instance.bestScore = Mathf.Ceil(Notefield.instance.holdNoteCount / Notefield.instance.realHoldNoteEvery) * GlobalVars.instance.holdScore;
		Evaluation.instance.debugScoreMaxHold = Mathf.Ceil(Notefield.instance.holdNoteCount / Notefield.instance.realHoldNoteEvery) * GlobalVars.instance.holdScore;
		Evaluation.instance.firstDifficulty = Notefield.currentDifficultyDisplayed;
		// Once the screen has faded out, the loading screen is hidden and unused assets are freed
		// before play starts.
		yield return StartCoroutine(Fader.instance.WaitForFadeOut());
		LoadingScreenController.HideScreen();
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		// With the on-screen controller, all touch overlays stay hidden. Otherwise the world-space
		// overlay shows together with the 3-key or 5-key overlay that matches triple mode.
		if (GlobalVars.instance.onScreenController) {
			touchInput3key.SetActive(false);
			touchInput5key.SetActive(false);
			touchInputWorldspace.SetActive(false);
			GameplayGUI.instance.SetOnScreenController(true);
		} else {
			touchInputWorldspace.SetActive(true);
			touchInput3key.SetActive(GlobalVars.instance.tripleMode);
			touchInput5key.SetActive(!GlobalVars.instance.tripleMode);
			GameplayGUI.instance.SetOnScreenController(false);
		}
		trackLanes3[0].gameObject.SetActive(GlobalVars.instance.tripleMode);
		trackLanes5[0].gameObject.SetActive(!GlobalVars.instance.tripleMode);
		Communications.lastPlayerID = GlobalVars.playerID;
		if (!GlobalVars.instance.freePlay) GlobalVars.samePlayer = true;
		// startReady is set before GameplayReset, and gameStartTime is taken only after that reset
		// finishes.
		startReady = true;
		yield return StartCoroutine(GameplayReset());
		gameStartTime = PreciseTime.time;
	}

	/// <summary>
	/// Despite its name, this waits until music player 1 starts playing. It then resets the header,
	/// zooms the camera, shows the pause button and disconnects in single-player games, and fades
	/// in.
	/// </summary>
	public virtual IEnumerator WaitForMusicEnd() {
		while (SoundManager.instance.musicPlayer[1].isPlaying == false) yield return null;
		GameplayGUI.instance.ResetHeader();
		mainCamAnim.Play("camera-gameplay-wheelzoomin mobile");
		if (GlobalVars.playerstate == state.singlegame) {
			GlobalVars.instance.mobilePauseButton.gameObject.SetActive(true);
			Communications.instance.ForceDisconnect();
		}
		GlobalVars.instance.mobileCancelButton.gameObject.SetActive(true);
		if (GlobalVars.instance.altScreenDisplay || SongOptions.instance.speedNewMultiplier < 0) UpdateCamera();
		Fader.instance.FadeIn();
	}

	/// <summary>
	/// Runs the shared light effect with its final flag set to false and waits for it to finish.
	/// </summary>
	public virtual IEnumerator ToggleLightsOnBeat(int sides, Color color, float intensity, float attack, float sustain, float release) {
		yield return StartCoroutine(EffectWorldLight(sides, color, intensity, attack, sustain, release, false));
	}

	/// <summary>
	/// Flashes the wheel lights until duration has passed, setting wheelLightsInUse for the whole
	/// run. Switching alternates sides 1 and 2, one after the other in low quality and overlapped
	/// otherwise, with each step lasting four frame deltas. Without switching, side 0 blinks. Time
	/// is checked only between cycles, so the last cycle can run past duration.
	/// </summary>
	public virtual IEnumerator ToggleCameraLightsOnBeat(Color color, float duration, bool switching) {
		double ti;
		ti = PreciseTime.time;
		wheelLightsInUse = true;
		if (switching) {
			while (PreciseTime.time - ti < duration) {
				if (GlobalVars.instance.lowQuality) {
					yield return StartCoroutine(EffectWorldLight(1, color, 8.0f, 0, (float)(PreciseTime.deltaTime * 4.0f), 0, true));
					yield return StartCoroutine(EffectWorldLight(2, color, 0.0f, 0, (float)(PreciseTime.deltaTime * 4.0f), 0, true));
				} else {
					StartCoroutine(EffectWorldLight(1, color, 8.0f, 0, (float)(PreciseTime.deltaTime * 4.0f), 0, true));
					yield return StartCoroutine(EffectWorldLight(2, color, 0.0f, 0, (float)(PreciseTime.deltaTime * 4.0f), 0, true));
					StartCoroutine(EffectWorldLight(2, color, 8.0f, 0, (float)(PreciseTime.deltaTime * 4.0f), 0, true));
					yield return StartCoroutine(EffectWorldLight(1, color, 0.0f, 0, (float)(PreciseTime.deltaTime * 4.0f), 0, true));
				}
			}
		} else {
			while (PreciseTime.time - ti < duration) {
				yield return StartCoroutine(EffectWorldLight(0, color, 8.0f, 0, (float)PreciseTime.deltaTime, 0, true));
				yield return StartCoroutine(EffectWorldLight(0, color, 0.0f, 0, (float)PreciseTime.deltaTime, 0, true));
			}
		}
		wheelLightsInUse = false;
	}
}

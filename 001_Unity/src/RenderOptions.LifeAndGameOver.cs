/*
 * Runs the gameplay screen's orientation and camera setup, life changes on hits and misses,
 * failure handling, and the end-of-song path. Hit and Miss change life, and when life reaches zero
 * Miss calls LowerDifficulty, which explodes pending notes through LowerDifficultyEach and may
 * step the chart down one difficulty. GameOver computes results, copies them into Communications
 * through ProtectScores, saves, shows the evaluation and draws the life chart from points
 * collected by AddLifeChartNode. QuitGame either restarts the chart in replay mode through
 * GameplayReset or leaves through ExitGameplayLevel, which clears notes, saves prefs and loads the
 * select scene. Flags such as gameOverRun, quitting, savedGame, scoresProtected and aborted keep
 * these steps from running twice.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;

using System.Linq;

public partial class RenderOptions : MonoBehaviour {

	/// <summary>
	/// Flips the scene between normal and inverted views; it only reads and sets absolute values,
	/// so calling it twice with the same flag gives the same result.
	/// </summary>
	public virtual void SetInverseScreen (bool inverseScreen) {
		
		// Stored globally first, because UpdateCamera and other code read GlobalVars.inverseScreen
		// rather than this parameter.
		GlobalVars.inverseScreen = inverseScreen;
		// Arrow Tillt
		noteExplodeVector.x = (inverseScreen) ? Mathf.Abs(noteExplodeVector.x) : -Mathf.Abs(noteExplodeVector.x);
		// Fix skybox rotation
		Quaternion skyboxRotation = skyboxRenderer.transform.rotation;
		Vector3 skyboxEuler = skyboxRotation.eulerAngles;
		// The two yaw values are 180 degrees apart, so inverting turns the sky halfway around; the
		// Euler angles are read, edited and written back as a whole rotation.
		skyboxEuler.y = (inverseScreen) ? 205 : 25;
		skyboxRotation.eulerAngles = skyboxEuler;
		skyboxRenderer.transform.rotation = skyboxRotation;
		
		// Re-position
		MoveReceptors();
		
		// Camera
		Vector3 newCameraPosition = new Vector3();
		Vector3 newCameraRotation = new Vector3();

		SetActiveFlowerLights(inverseScreen);

		// Replay runs use their own camera pairs; live play uses the mobile positions, and each
		// pair is picked by the inversion flag.
		if(!GlobalVars.replay)
		{
			if(inverseScreen)
				newCameraPosition = cameraUpPositionMobile ;
			else
				newCameraPosition = cameraDownPositionMobile;
		
			newCameraRotation = (inverseScreen) ? cameraUpRotation : cameraDownRotation;
		}
		else
		{
			newCameraPosition = (inverseScreen) ? cameraUpReplayPosition : cameraDownReplayPosition;
			
			newCameraRotation = (inverseScreen) ? cameraUpReplayRotation : cameraDownReplayRotation;			
		}
		
		mainCameraTransform.position = newCameraPosition;
		// The rotation is kept as Euler angles and converted only here.
		mainCameraTransform.rotation = Quaternion.Euler(newCameraRotation);
	}
	
	/// <summary>
	/// Derives inversion from the sign of the note speed, so a speed of -1.5 inverts the screen and
	/// 1.5 does not. SetInverseScreen must run first, because the world master and track mirroring
	/// below read the global flag it sets.
	/// </summary>
	public virtual void UpdateCamera () {
		
		// Make sure animations aren't active
		mainCamAnim.Stop();
		
		GameplayGUI.instance.ResetHeader();
		SetInverseScreen(SongOptions.instance.speedNewMultiplier < 0);
		
		// Check world master
		worldMaster.position = (GlobalVars.inverseScreen) ? worldMasterInversePosition : worldMasterPosition;
		worldMasterForcePosition = true;

		// Mobile rotation
		if (!GlobalVars.instance.use3dWheel) {
			// Slot rotation			
			if (!GlobalVars.inverseScreen && Track.instance.trackMobile.position.x > 0) {
				// The track's x is kept negative when not inverted and positive when inverted; it
				// is negated only when the sign is wrong, so 2 becomes -2 in normal view and
				// repeated calls change nothing.
				float newSlotX = Track.instance.trackMobile.position.x*-1;
				Vector3 newSlotPos = Track.instance.trackMobile.position;
				newSlotPos.x = newSlotX;
				Track.instance.trackMobile.position = newSlotPos;
			}else if (GlobalVars.inverseScreen && Track.instance.trackMobile.position.x < 0) {
				float newSlotX = Track.instance.trackMobile.position.x*-1;
				Vector3 newSlotPos = Track.instance.trackMobile.position;
				newSlotPos.x = newSlotX;
				Track.instance.trackMobile.position = newSlotPos;
			}
			// Same sign rule for localScale.z: positive in normal view and negative when inverted,
			// which mirrors the track along z.
			if (!GlobalVars.inverseScreen && Track.instance.trackMobile.localScale.z < 0) {
				float newScaleZ = Track.instance.trackMobile.localScale.z*-1;
				Vector3 newScale = Track.instance.trackMobile.localScale;
				newScale.z = newScaleZ;
				Track.instance.trackMobile.localScale = newScale;
			}else if (GlobalVars.inverseScreen && Track.instance.trackMobile.localScale.z > 0) {
				float newScaleZ = Track.instance.trackMobile.localScale.z*-1;
				Vector3 newScale = Track.instance.trackMobile.localScale;
				newScale.z = newScaleZ;
				Track.instance.trackMobile.localScale = newScale;
			}
			// Mobile rotation
			if (!GlobalVars.inverseScreen) {
				// The track tilt follows the camera pitch: with a pitch of 30, normal view gives
				// 360+(30-90)=300, and inverted gives 360-(-60)=420, which is the same rotation as
				// 60.
				float mobileRot = 360 + (mainCameraTransform.rotation.eulerAngles.x-90);
				Quaternion newMobileRot = Track.instance.trackMobile.rotation;
				Vector3 newMobileRotEuler = newMobileRot.eulerAngles;
				newMobileRotEuler.x = mobileRot;
				newMobileRot.eulerAngles = newMobileRotEuler;
				Track.instance.trackMobile.rotation = newMobileRot;
			}else{
				float mobileRot = 360 - (mainCameraTransform.rotation.eulerAngles.x-90);
				Quaternion newMobileRot = Track.instance.trackMobile.rotation;
				Vector3 newMobileRotEuler = newMobileRot.eulerAngles;
				newMobileRotEuler.x = mobileRot;
				newMobileRot.eulerAngles = newMobileRotEuler;
				Track.instance.trackMobile.rotation = newMobileRot;
			}
		}
		// Viewports and mobile UI are rebuilt after the world and track have moved.
		Software.instance.ForceCheckViewports();
		Software.instance.SetupMobileUI();
	}
	
	/// <summary>
	/// Runs once per session because of scoresProtected. It snapshots Evaluation's results into
	/// Communications' last fields before later code clears them. GameOver calls it after
	/// CalculateBestScore and CalculateAccuracy, so the copied accuracy is current.
	/// </summary>
	public virtual void ProtectScores () {
		
		if (!scoresProtected) {
			scoresProtected = true;
		} else return;
		
		Communications.lastLastDifficulty = Notefield.currentDifficultyDisplayed;
		Communications.lastScoreSet = Evaluation.score;
		
		Communications.lastNotesHit = Evaluation.notesHit;
		Communications.lastNotesGood = Evaluation.notesGood;
		Communications.lastNotesEarlyLate = Evaluation.notesEarlyLate;
		Communications.lastNotesMissed = Evaluation.notesMissed;
		Communications.lastNotesPerfect = Evaluation.notesPerfect;
		Communications.lastNotesTruePerfect = Evaluation.notesTruePerfect;
		Communications.lastAccuracy = Evaluation.accuracy;

		Communications.lastScorePercentSet = Evaluation.scorePercent;
		
		Communications.lastMaxCombo = Evaluation.maxCombo;
		
		Communications.lastFirstDifficulty = Evaluation.instance.firstDifficulty;
		
		Communications.lastRolls = Evaluation.holdsHit;
		
		Communications.lastFails = Evaluation.instance.fails;
		
		Communications.lastAbandoned = Evaluation.instance.abandoned;
		
		Communications.lastQuit = Evaluation.instance.quit;

		Communications.lastSelected = song.selected;
		
		Communications.lastTitle = song.shortTitle.ToString();

		Communications.lastBeginner = Notefield.beginnerMode;
		
		// Stored as an int: 1 for a network game, 0 otherwise.
		if (GlobalVars.playerstate == state.netgame) Communications.lastMulti = 1;
		else Communications.lastMulti = 0;
		
		// Slot order is fixed: 0 pro, 1 triple, 2 mini.
		Communications.lastMods[0] = GlobalVars.instance.proMode;
		Communications.lastMods[1] = GlobalVars.instance.tripleMode;
		Communications.lastMods[2] = GlobalVars.instance.miniMode;
		
		SongOptions.instance.lastSong = song.shortTitle.ToString();
		SongOptions.instance.lastName = GlobalVars.playerName;
		// The string round trip rounds the score to four decimals and the percent to six, so
		// 12.345678 becomes 12.3457. SaveLastGamePrefs then scales these to ints.
		SongOptions.instance.lastScore = float.Parse(Evaluation.score.ToString("F4"));
		SongOptions.instance.lastPercent = float.Parse(Evaluation.scorePercent.ToString("F6"));
		SongOptions.instance.lastPro = GlobalVars.instance.proMode;
		
		// Prefs are saved before the score cache is replaced.
		SaveLastGamePrefs();
		
		//and clear the score cache
		GlobalVars.lastGameScores = new string[4];
	}

	/// <summary>
	/// Adds one life chart point: x maps song progress into chartBounds.x..y and y maps life as a
	/// fraction of the maximum into chartBounds.z..w. For example, 30 s into a 120 s clip gives
	/// 0.25 of the way across, and life 0.5 of a maximum of 1 lands midway. It does nothing without
	/// a playing clip on music channel 1, and Mathf.Lerp clamps both fractions to 0..1.
	/// </summary>
	public virtual void AddLifeChartNode () {
		
		if (SoundManager.instance.musicPlayer[1].clip == null || !SoundManager.instance.musicPlayer[1].isPlaying) return;
		
		float perc = (float)(secondsElapsedExact / SoundManager.instance.musicPlayer[1].clip.length);

		float lerpX = Mathf.Lerp(chartBounds.x, chartBounds.y, perc);
		
		float percL = life / (float)GlobalVars.instance.lifeMaximum;
		
		float lerpY = Mathf.Lerp(chartBounds.z, chartBounds.w, percL);
		
		Vector2 vec = new Vector2();
		vec.x = lerpX;
		vec.y = lerpY;
		
		lineNodes.Add(vec);
	}

	/// <summary>
	/// Sizes the line to the node count before setting positions, so every index passed to
	/// SetPosition exists; z is flattened to 0. GameOver calls it once, after the song.
	/// </summary>
	public virtual void DrawLifeChart () {
		chartLine.SetVertexCount(lineNodes.Count);
		for (int i = 0; i < lineNodes.Count; i++) {
			Vector3 adjNode = new Vector3();
			adjNode.x = lineNodes[i].x;
			adjNode.y = lineNodes[i].y;
			adjNode.z = 0;
			chartLine.SetPosition(i, adjNode);
		}
	}
	
	/// <summary>
	/// Fades the attract clip on channel 0 over half a second only when that named clip is loaded,
	/// then stops channel 1 at once. InitialSetup runs as its own coroutine, so this one ends
	/// immediately.
	/// </summary>
	public virtual IEnumerator GameplayReset ()
	{		
		// Stop SongSelect music (GlobalVars.RestartAudio, run from Awake, has already taken the clips off)
		if (SoundManager.instance.musicPlayer[0].clip != null && SoundManager.instance.musicPlayer[0].clip.name == "SongSelect_Attract") {
			SoundManager.instance.StopMusicVolume(0, 0.5f);
		}
		// Start gameplay music
		SoundManager.instance.PlaySFX(2, sfxclip.trackStart);

		SoundManager.instance.StopMusicVolume(1, 0);

		// Resets the song, then starts the music and note logic once the preheat frames are done.
		StartCoroutine(InitialSetup());

		yield break;
	}
	
	/// <summary>
	/// Clears silentRecord before starting; GameOver stops the recording only when
	/// debugRecordGameFPS is set.
	/// </summary>
	public virtual void StartRecordGameFPS () {
		ShowFPS.instance.silentRecord = false;
		ShowFPS.instance.StartRecording();
	}
	
	public virtual void StopRecordGameFPS () {
		ShowFPS.instance.StopRecording();
	}
	
	/// <summary>
	/// beatSamples is samples per beat and beatSamp is frequency times beats per second: at 44100
	/// Hz and 120 bpm (2 beats per second) they are 22050 and 88200.
	/// </summary>
	public virtual void SetSamples () {
		
		beatSamples = musicFrequency / (song.bpm/60);	
		
		beatSamp = musicFrequency * (song.bpm/60);

	}
	
	/// <summary>
	/// Updates the song tempo and tap rate, recomputes the sample counts from the new bpm, and
	/// raises changedBPM for other code to notice.
	/// </summary>
	public virtual void ChangeBPM (float setBPM) {
		
		song.bpm = setBPM;
		InputOptions.instance.SetTapRate(setBPM);
		
		SetSamples();
		changedBPM = true;

	}
	
	public virtual void EndTimer () {
		Debug.Log("Gameplay: Timer ended!");
		// Only records the expiry; other code reads timerExpired.
		timerExpired = true;
	}
	
	//handles ALL ways out of gameplay. Called by the gameplay GUI's back buttoton.
	public virtual void QuitGame () {

		// ExitGameplayLevel sets quitting, so later calls are ignored once the exit has run.
		if (quitting) return;

		// Multiplayer Host decides
		if (GlobalVars.playerstate == state.netgame && GlobalVars.netPlayerCom != null && !GlobalVars.replay) {
			// In a live network game the host is told whether the game finished normally (true) or
			// was aborted.
			GlobalVars.netPlayerCom.FinishNetGame(!aborted);
		}
		
		// Network Demo
		if (!GlobalVars.replay && !aborted) {
			// A live run that ended normally switches to replay mode and restarts the chart as a
			// demo. Touch inputs are hidden, and gameOver is cleared so the demo can end again.
			// Aborted runs, and quits during replay, go straight to ExitGameplayLevel.
			GlobalVars.replay = true;
			gameOver = false;

			touchInput3key.SetActive(false);
			touchInput5key.SetActive(false);
			touchInputWorldspace.SetActive(false);

			GameplayGUI.instance.SetOnScreenController(false);

			if (UNETClient.queuedConnection) StartCoroutine(UNETClient.instance.MakeConnection());
			StartCoroutine(GameplayReset());
		}
		// No Demo
		else StartCoroutine(ExitGameplayLevel());
	}
	
	public virtual IEnumerator ExitGameplayLevel () {
		// Waits until the end of the frame, then tears gameplay down: it clears notes and pools,
		// saves the score, restores the mods, persists coins and credits, and then loads scenes.
		yield return new WaitForEndOfFrame();

		GlobalVars.instance.gameplayTitleLabel.gameObject.SetActive(false);
		GlobalVars.instance.gameplayHighScoreLabel.gameObject.SetActive(false);

		//set replay flag to false
		GlobalVars.replay = false;
		
		//clear the note spreadsheets
		Notefield.instance.Clear();

		//clear created notes
		NoteObjectPools.Cleanup();

		//and clear the score cache
		Evaluation.instance.ClearScoresPost();
		GlobalVars.playerDifficulty = 0;
		GlobalVars.playerDifficultyCategory = 0;
		
		//save if user crashes out of game
		if (!GlobalVars.autoplay && !savedGame) {
			// savedGame stops a second save when GameOver has already saved this run.
			Communications.instance.StartSaveScore();
			savedGame = true;
		}
		
		//reset the pro mode flag if it, was started that way.
		if (startedInProMode) {
			// LowerDifficulty can switch pro mode off during the song; this turns it back on for
			// the next song.
			GlobalVars.instance.proMode = true;
			GlobalVars.instance.ShowMods();
		}

		if (GlobalVars.autoplay) GlobalVars.autoplay = false;

		GlobalVars.instance.UpdateCounters();
		
		SaveData.SetInt("temp-coins", GlobalVars.coins);
		SaveData.SetInt("temp-credits", InGameCredits.ArcadeCredits);
		
		// Saved before either Reboot call below, because Reboot quits the application.
		SaveData.Save();
		
		//if there's an update pending save the prefs and restart the game completely
		if (SaveData.HasKey("temp-updatepending") && SaveData.GetInt("temp-updatepending") == 1) Reboot();
		
		// Forces a restart once the load counter reaches loadsUntilReload.
		if (GlobalVars.instance.loadsSinceStartup >= GlobalVars.instance.loadsUntilReload) Reboot();

		if (GlobalVars.playerstate == state.netgame) UNETClient.instance.LeaveRoom();
		quitting = true;
		// quitting is set after saving and before the receptors are destroyed and song assets
		// unloaded.
		DestroyReceptors();

		Resources.UnloadUnusedAssets();

		if (AssetLoader.instance != null) AssetLoader.instance.UnloadAllSongSpecificData(true);

		if (!InputOptions.serviceButtonPressed) {
			// Skipped when the service button was pressed; otherwise the transition scene and then
			// the select scene are loaded.
			SceneManager.LoadScene(HelperConsts.TRANSITION_SCENE);
			SceneManager.LoadScene(HelperConsts.SELECT_SCENE);
		}
	}
	
	public virtual void Reboot () {
		// Marks a restart in SaveData, then quits the application.
		SaveData.SetInt("temp-restart", 1);
		Application.Quit();
	}
	
	public virtual void SaveLastGamePrefs () {
		
		SaveData.SetInt("temp-graces", GlobalVars.gracesRemaining);
		SaveData.SetString("temp-lastselectedsongname", SongOptions.instance.lastSelectedSongName);
		SaveData.SetString("temp-lastsong", SongOptions.instance.lastSong);
		SaveData.SetString("temp-lastname", SongOptions.instance.lastName);
		// Scores become ints by scaling and flooring: 12.3457 becomes 123457, and a percent of
		// 0.987654 becomes 987654.
		SaveData.SetInt("temp-lastscore", Mathf.FloorToInt(SongOptions.instance.lastScore * 10000));
		SaveData.SetInt("temp-lastpercent", Mathf.FloorToInt(SongOptions.instance.lastPercent * 1000000));
		SaveData.SetInt("temp-lastdifficulty", Notefield.lastDifficulty);
		
		SaveData.Save();

	}
	
	public virtual IEnumerator GameOver () {
		
		// gameOverRun blocks re-entry while this coroutine waits, and it is cleared at the end.
		// Only live runs compute scores, tickets and the evaluation; aborted runs still save but
		// skip the evaluation, the fade to white and the chart.
		if (gameOverRun) yield break;

		gameOverRun = true;

		GlobalVars.instance.gameplayTitleLabel.gameObject.SetActive(false);
		GlobalVars.instance.gameplayHighScoreLabel.gameObject.SetActive(false);
		
		AdController.ToggleTapjoyConnection(true);
		
		if (!GlobalVars.replay) {
			
			if (GlobalVars.debugRecordGameFPS) StopRecordGameFPS();

			//set goal and tickets
			Evaluation.instance.CalculateBestScore();
			Evaluation.instance.CalculateAccuracy();
			
			ProtectScores();
			
			// Calculate tickets
			if (!aborted) Evaluation.instance.CalculateTickets();
			
			// When Decrypt returns true for the player login, the player's stored game and best
			// scores are passed to the evaluation.
			if (HelperMethods.Decrypt(GlobalVars.playerLogin)) {
				Evaluation.lastGameScore = GlobalVars.playerGameScore;
				Evaluation.lastBestScore = GlobalVars.playerBestScore;
				Evaluation.lastBestPercent = GlobalVars.playerBestPercent;
			}
			
			// The full time is the clip length; the shown time is cut to proFailTime, the music
			// time LowerDifficulty recorded at the first pro failure.
			if (SoundManager.instance.musicPlayer[1].clip != null) EvaluationGUI.audioFullTime = SoundManager.instance.musicPlayer[1].clip.length;
			
			//single evaluation
			if (!Evaluation.proFail && SoundManager.instance.musicPlayer[1].clip != null) {
				EvaluationGUI.audioTime = SoundManager.instance.musicPlayer[1].clip.length;
				EvaluationGUI.audioTimeText = HelperMethods.FloatToTime(SoundManager.instance.musicPlayer[1].clip.length);
			}
			else{
				EvaluationGUI.audioTime = Evaluation.proFailTime;
				EvaluationGUI.audioTimeText = HelperMethods.FloatToTime(Evaluation.proFailTime);
			}
			// Skip evaluation on abort
			if (!aborted) {
				EvaluationGUI.instance.LoadEvaluation();
				StartCoroutine(StartTimer());
			}
			
			//save the scores
			if (!savedGame && (aborted || HelperMethods.Decrypt(GlobalVars.playerLogin))) {
				if (!GlobalVars.autoplay) {
					Communications.instance.StartSaveScore();
					savedGame = true;
				}
			}
			// Skip dip to white & drawing graph on abort
			if (!aborted) {
				// Waits waitSecsAfterSong before the dip to white and the XP bonus.
				yield return new WaitForSeconds(GlobalVars.instance.waitSecsAfterSong);
				Fader.instance.FadeDip(Color.white, 0.5f);

				if (HelperMethods.Decrypt(GlobalVars.playerLogin)) {
					StartCoroutine(EvaluationGUI.instance.ShowAndCalcXPBonus());
				}

				//time for gameplay graph
				DrawLifeChart();
				
				//enable the button since gameplay is over
				EvaluationGUI.instance.screenActiveTime = PreciseTime.time;
			}
		}
		
		// fadeOut makes this block run once. Replay and aborted runs show a loading screen: when
		// the load count is a multiple of 3 (0, 3, 6...), the ComingSoon type is shown as a
		// coroutine; otherwise the default is shown.
		if (!fadeOut) {
			//if replay mode, computer is attracting so turn off gameplay assets.
			if (GlobalVars.replay || aborted) {

				float loadsSinceStartup = (float)GlobalVars.instance.loadsSinceStartup;
				if (loadsSinceStartup % 3 == 0) StartCoroutine(GlobalVars.instance.ShowLoadingScreen(LoadScreenType.ComingSoon));
				else GlobalVars.instance.ShowLoadingScreen();

				fadeOut = true;

				Fader.instance.FadeOut();
				
				if (GlobalVars.instance.timerEvaluation > 0) GlobalVars.instance.StopTimer();

				GlobalVars.instance.mobilePauseButton.gameObject.SetActive(false);
				GlobalVars.instance.mobileCancelButton.gameObject.SetActive(false);
			}
		}
		
		gameOverRun = false;
		// gameOver is raised only after every step above has finished.
		gameOver = true;
	}
	
    public virtual IEnumerator StartTimer ()
    {
        // Ends immediately; GameOver starts it after loading the evaluation.
        yield break;
    }
	
	public virtual void AbortDemo () {
		// Sets the demo flag, then takes the normal abort path.
		abortDemo = true;
		Abort();
	}
	
	/// <summary>
	/// The first abort of a run that isn't already abandoned marks it quit, and it refunds credits
	/// unless free play or autoplay is on. aborted is then always set and GameOver started, which
	/// skips the evaluation.
	/// </summary>
	public virtual void Abort () {
		if (!Evaluation.instance.abandoned && !aborted) {
			Evaluation.instance.quit = true;
			// End credit
			if (!acceptCredit && !GlobalVars.instance.freePlay && !GlobalVars.autoplay && !acceptCredit) {
				InGameCredits.RefundCredits(GlobalVars.instance, true, song.GetUniqueName());
			}
        }

	    aborted = true;
	    StartCoroutine(GameOver());
	}
	
	public virtual void LowerDifficultyReset () {
		// Invoked 3 seconds after LowerDifficulty, so a new failure can be handled again.
		lowerDifficultyWait = false;
	}
	
	//notefield.cs calls this to show the yellow explosion
	public virtual void ExplodeReceptor ( noteform nf, int notelane ) {
		// Bail if disabled
		if (!GlobalVars.instance.particlesEnabled) return;

		// receptorEmitters is indexed [lane, emitter]. Emitter 0 always emits white; the other
		// emitters fire only for notes with colorExplosions on, in the lane's note color, so holds
		// and connectors get only the white burst. Each emission is at the local origin with zero
		// velocity.
		Vector3 fakevector = new Vector3(0,0,0);
		
		// Iterate emitters
		for (int i = 0; i < receptorEmitters.GetLength(1); i++) {
			var emitter = (ParticleSystem)receptorEmitters[notelane,i];

			if (i == 0) {
				//for the yellow/red
				fakevector = new Vector3(0,0,0);
				emitter.Emit(fakevector, Vector3.zero, emitter.startSize, emitter.startLifetime, Color.white);
			}else if ((nf == noteform.note) && GlobalVars.instance.colorExplosions) {
				fakevector = new Vector3(0,0,0);
				
				//set the color to the color of the note
				emitter.Emit(fakevector, Vector3.zero, emitter.startSize, emitter.startLifetime, Assets.instance.noteColors[notelane]);
			}

		}
		
	}
	
	public virtual void LowerDifficulty (bool onlyExplode)
	{
		// Repeated failures within 3 seconds are ignored. With onlyExplode, the fail is still
		// counted and notes still explode, but the difficulty doesn't step down and the speed and
		// skin resets at the end are skipped.
		if (lowerDifficultyWait) return;
		lowerDifficultyWait = true;
		Invoke("LowerDifficultyReset", 3);

		Evaluation.fail = true;
		
		difficultyDownTimer = loseLifeTime;
		
		Evaluation.instance.fails = Evaluation.instance.fails+1;
		Track.instance.deathFlashDuration = difficultyDownTimer;
		Track.instance.deathFlashDurationRem = difficultyDownTimer;
		
		Notefield.lastDifficulty = Notefield.currentDifficulty;

		float pitchChange = 0;
		
		// Pro failsafe: a failure before proFailsafeSecs after the first note turns pro mode off.
		// For example, with the first note at 4 s and a failsafe of 10, a failure at 12 s disables
		// pro, while one at 15 s stays a pro failure.
		if (GlobalVars.instance.proMode && GetTimeSinceGameStart() < GlobalVars.instance.proFailsafeSecs+Notefield.instance.firstNoteSec) {
			GlobalVars.instance.proMode = false;
			Notefield.proMode = false;
			GlobalVars.instance.ShowMods();

			if (GlobalVars.playerstate != state.singlegame) StartCoroutine(GameplayGUI.instance.ShowSystemMessage("PRO MODE DISABLED"));

			GlobalVars.GetDifficultyCategory();
		}
	
		if (GlobalVars.instance.proMode) {
			
			pitchChange = UnityEngine.Random.Range(0.8f, 1.1f);
			SoundManager.instance.PlaySFX(1, sfxclip.failexplode, pitchChange, 2f);
			
			// proFail and its music time are recorded only on the first pro failure; single-player
			// pro failure also stops the music.
			if (!Evaluation.proFail) {
				Evaluation.proFail = true;
				Evaluation.proFailTime = SoundManager.instance.musicPlayer[1].time;
			}

			if (GlobalVars.playerstate == state.singlegame)	SoundManager.instance.StopAllMusic();
		}else {

			pitchChange = UnityEngine.Random.Range(0.5f, 0.7f);
			SoundManager.instance.PlaySFX(1, sfxclip.codeentry, pitchChange, 0.5f);
		}
	
		//keep it from actually making the difficulty lower
		if (!onlyExplode && !Evaluation.proFail && currentDifficultyIndex > 0) {
			// Steps down one index only when not exploding only and pro hasn't failed; index 0
			// stays where it is.
			currentDifficultyIndex -= 1;
			
			Notefield.currentDifficulty = Notefield.instance.diffSelections[currentDifficultyIndex];
			Notefield.currentDifficultyDisplayed = Notefield.instance.diffDisplay[currentDifficultyIndex];
			Notefield.lastDifficulty = Notefield.currentDifficulty;
			
			GlobalVars.playerDifficulty = Notefield.currentDifficultyDisplayed;
			if (!GlobalVars.replay) StartCoroutine(GameplayGUI.instance.ShowSystemMessage(string.Format(Lang.Str("game_lowerdifficulty"), GlobalVars.playerDifficulty, GameplayGUI.instance.GetDifficultyText())));
		}
		
		//noteford missing routine
		for (int i = Notefield.noteInfo.Count-1; i >= Notefield.instance.nextNoteID; i -= 1) {
			// Walks backward from the last note to nextNoteID, so only notes not yet reached and
			// with a live transform are handled; holds and connectors are handled only when holds
			// exist.
			if (Notefield.noteInfo[i].trans != null) LowerDifficultyEach(noteform.note, i, loseLifeTime, onlyExplode);
		}
		//holdord missing routine
		if (Notefield.holdInfo.Count > 0) {
			for (int i = Notefield.holdInfo.Count-1; i >= Notefield.instance.nextHoldID; i -= 1) {
				if (Notefield.holdInfo[i].trans != null) LowerDifficultyEach(noteform.hold, i, loseLifeTime, onlyExplode);
			}
			//also connectordmissing
			for (int i = Notefield.connectInfo.Count-1; i >= Notefield.instance.nextConnectorID; i -= 1) {
				if (Notefield.connectInfo[i].trans != null) LowerDifficultyEach(noteform.connector, i, loseLifeTime, onlyExplode);
			}
		}
		
		//set respawn to true. This is set to false in demomode.cs when the chart restarts to be played again.
		if (!Evaluation.proFail) respawn = true;
		
		// Input timing is refreshed for the difficulty now in effect.
		InputOptions.instance.SetInputTiming();
		
		//this keeps displaying the difficulty level properly on the gameplay GUI
		GlobalVars.playerDifficultyCategory = GlobalVars.GetDifficultyCategory();

		// Undo changes if fail
		if (onlyExplode) return;

		// Neutrals MUST be placed here for issue #2392
		// Turn on for easy/novice difficulties
		
		// Reset speed
		if (GlobalVars.instance.noSpeedChangeOnEasy && SongOptions.instance.speedNewMultiplier != GlobalVars.instance.defaultNoteSpeed) {
			// With noSpeedChangeOnEasy, a displayed difficulty below difficultyThresholds[2]
			// resets the speed to the default and starts the speed change timer.
			if (Notefield.currentDifficultyDisplayed < Notefield.instance.difficultyThresholds[2]) {
				SongOptions.instance.speedNewMultiplier = GlobalVars.instance.defaultNoteSpeed;
				noteSpeedChangeTimeRem = noteSpeedChangeTime;
			}
		}

		// Reset skin
		if (GlobalVars.instance.noSkinChangeOnEasy && Assets.instance.noteColorsSelection != 1) {
			if (Notefield.currentDifficultyDisplayed < Notefield.instance.difficultyThresholds[2]) {
				// The neon colors are applied unless color selection 1 is already active.
				SetNeonColors();
			}
		}
	}
	
	//used within lowerdifficulty() only.
	public virtual void LowerDifficultyEach (noteform nf, int ni, float killTill, bool onlyExplode)
	{
		// After a pro failure the window is infinite, so every remaining note explodes. noteComLDE
		// and noteSecsRemainingLDE are shared fields, overwritten on each call.
		if (Evaluation.proFail) killTill = Mathf.Infinity;
		
		if (nf == noteform.note) {
			noteComLDE = Notefield.noteInfo[ni].com;
			noteSecsRemainingLDE = Notefield.noteInfo[ni].com.existOnSec;

		}else if (nf == noteform.hold) {
			noteComLDE = Notefield.holdInfo[ni].com;
			noteSecsRemainingLDE = Notefield.holdInfo[ni].com.existOnSec;
		}else if (nf == noteform.connector) {
			noteComLDE = Notefield.connectInfo[ni].com;		
			noteSecsRemainingLDE = Notefield.connectInfo[ni].com.existOnSec;
		}
		
		// Seconds until the note appears: with a window of 2, a note at 50 s when 49 s have
		// elapsed gives 1, which is within 2, so it explodes; at 55 s it gives 6 and stays.
		noteSecsRemainingLDE -= secondsElapsed;

		if (noteSecsRemainingLDE <= killTill && !noteComLDE.exploded) {
			// Notes and holds not already missed are flagged as failed; connectors are only
			// exploded.
			if (nf != noteform.connector && !noteComLDE.missed) noteComLDE.failNote = true;
			noteComLDE.AnimateExplosion(false);
		}
		
		if (onlyExplode) return;
		
		// When the difficulty actually drops, notes that belong only to higher difficulties
		// explode, and easy difficulties recolor the notes unless noSkinChangeOnEasy is set.
		noteComLDE.DifficultyCheck();

		// Moved seperately to prevent issue #2392.
		if (nf == noteform.note) {
			if (noteComLDE.appearsInDifficulty > Notefield.currentDifficulty && !noteComLDE.exploded) noteComLDE.AnimateExplosion(false);

			if (!GlobalVars.instance.noSkinChangeOnEasy) {
				if (Notefield.currentDifficultyDisplayed < Notefield.instance.difficultyThresholds[2]) {
					noteComLDE.ChangeColors();
				}
			}
		}
	}
	
	public virtual void OnDestroy () {
		// The static instance is cleared only if it still points to this object.
		if (instance == this) instance = null;
	}
	
	//called when a miss occurs on a note in gameplay
	public virtual void Miss (noteform nf) {
		// Only notes change life. In pro mode each miss costs 1/proMisses, so 4 gives 0.25.
		// Otherwise the table index is the difficulty category minus one, floored at 0 and capped
		// at lifeGain.Length-1.
		if (nf == noteform.note) {
            missConsecutive++;
		
			Track.instance.Miss();

			//handle gameplay
			if (GlobalVars.instance.proMode) {
				life -= 1f/GlobalVars.instance.proMisses;
			}else{
				int lossindex = GlobalVars.playerDifficultyCategory-1;
				if (lossindex < 0) lossindex = 0;
				else if (lossindex >= GlobalVars.instance.lifeGain.Length) lossindex = GlobalVars.instance.lifeGain.Length-1;
				life -= 1f/GlobalVars.instance.lifeLoss[lossindex];
			}

			// Truncates life to four decimals, so 0.33336 becomes 0.3333.
			life = (float)(Math.Truncate(life*10000) / 10000);

			//lower difficulty here, this gets the songs overwith
			if (life <= 0 && GlobalVars.instance.lowerDifficultyOnDeath && !expertDontLowerDifficulty) {
				// At zero life, a full difficulty drop happens when lowerDifficultyOnDeath is on
				// and expertDontLowerDifficulty is off; otherwise notes only explode. Life itself
				// isn't reset here.
				LowerDifficulty(false);
			}else if (life <= 0) {
				if (!GlobalVars.instance.lowerDifficultyOnDeath || expertDontLowerDifficulty) LowerDifficulty(true);
			}
		
			if (GlobalVars.playerstate == state.netgame) GlobalVars.netGameCom.UpdateGUIScores();
        }
		
	}
	
	//called when a hit occurs on a note in gameplay
	public virtual void Hit (noteform nf, int ni, float accuracy, float normAccuracy) {
		// Normalize values
		normAccuracy = Mathf.Clamp(1 - Mathf.Abs(normAccuracy), 0, 1);
		// Life gain is all or nothing: 0.4 clamps to 0.6 and becomes 1, while 1.2 clamps to 0 and
		// stays 0.
		if (normAccuracy > 0) normAccuracy = 1;
	
		if (nf == noteform.note) {
			// Both thresholds scale maxMiss. With maxMiss 0.2 and windows of 0.5 and 0.8, late is
			// 0.1 and miss is 0.16, so an accuracy of 0.12 plays Miss(1).
			missLength = (double)InputOptions.instance.maxMiss * GlobalVars.instance.timingWindows[2];
			lateLength = (double)InputOptions.instance.maxMiss * GlobalVars.instance.timingWindows[1];

			// Increase hit count
			missConsecutive = 0;

			if (!GlobalVars.instance.proMode) {
				int lossindex = GlobalVars.playerDifficultyCategory-1;
				if (lossindex < 0) lossindex = 0;
				else if (lossindex >= GlobalVars.instance.lifeGain.Length) lossindex = GlobalVars.instance.lifeGain.Length-1;
				// Pro mode gains no life from hits; otherwise life is capped at lifeMaximum just
				// below.
				life += normAccuracy / GlobalVars.instance.lifeGain[lossindex];
			}
	
			if (life > GlobalVars.instance.lifeMaximum) life = GlobalVars.instance.lifeMaximum;
			
			if (GlobalVars.playerstate == state.netgame) GlobalVars.netGameCom.UpdateGUIScores();

			// Hit
			if (Mathf.Abs(accuracy) > missLength) SoundManager.instance.Miss(0);
			else if (Mathf.Abs(accuracy) > lateLength) SoundManager.instance.Miss(1);
			else SoundManager.instance.Hit();

		}else if (nf == noteform.hold) {
			//play the regular hit noise for holds
			SoundManager.instance.Hit();
		}
	}
	
	/// <summary>
	/// Uses the same x mapping as AddLifeChartNode to slide the bar's local x with song progress,
	/// only while channel 1 is playing.
	/// </summary>
	public virtual void MoveProgressBar () {

		if (!SoundManager.instance.musicPlayer[1].isPlaying) return;
		
		float perc;		
		float lerpX;
		
		perc = (float)(secondsElapsedExact / SoundManager.instance.musicPlayer[1].clip.length);

		lerpX = Mathf.Lerp(chartBounds.x, chartBounds.y, perc);
		
		Vector3 newTimeBarPosition = timeProgressBar.transform.localPosition;
		
		newTimeBarPosition.x = lerpX;
		
		timeProgressBar.transform.localPosition = newTimeBarPosition;
		
	}
}

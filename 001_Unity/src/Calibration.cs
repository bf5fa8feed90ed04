/*
 * Runs a three-round timing calibration and turns the player's taps into an input offset and a
 * video offset. Update and FixedUpdate advance the song position from the audio source's sample
 * counter. BeatCounter turns that position into elapsed beats and the times of the surrounding
 * beats. GetInput forwards press edges to TapPress, which measures each tap against the nearest
 * beat and advances the round once enough taps agree. Rounds follow the stage constants: a 64 bpm
 * audio round, a 128 bpm audio round that already applies the first result, and a video round that
 * is either tapped or adjusted by hand. ShowResults then compares the new values with the stored
 * ones, and MakeDecision keeps, retries or saves them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Text;

[Serializable]
public class Calibration : MonoBehaviour
{ 
	[NonSerialized]
	public static Calibration instance;
	/// <summary>
	/// Handle of the running AnimateTapText coroutine, kept so ResetSong starts it only once for
	/// the audio rounds and stops it for the video round.
	/// </summary>
	private Coroutine tapBeatAnimation;
	
	/* Some of these exposed values should not be toyed with unless you know what you're doing.
	 * I recommend that leave them as is.
	 */
	 
	//Meta
	private int musicChannels = 2;
	/// <summary>
	/// Samples per second, used to turn sample counts into seconds; LoadSong replaces this default
	/// with the loaded clip's frequency.
	/// </summary>
	private double musicFrequency = 44100;
	public float bpm = 128;
	public float musicOffset; //Offset of the music. If the first beat of your song does not start at 0 seconds in the actual track then put how much it is off here (in seconds).
					//Tip: Clap in your DAW and put the track marker right on the clap spike. Put the timestamp here.
	
	//Sample Based Music Tracking
	private double timeSamples = 0;
	private double lastTimeSamples = 0;
	private double timeSamplesExact = 0;
	private double lastTimeSamplesExact = 0;
	/// <summary>
	/// Samples per beat, set by SetSamples; for example 44100 Hz at 64 bpm gives 44100 / (64/60) =
	/// 41343.75.
	/// </summary>
	private double beatSamples = 0;
	private double beatSamp = 0;
	private bool startTimeEstimate = false;
	private bool startReady = false;
	
	//Beat Counters
	private double beatsElapsed = 1;
	private double secondsElapsed = 0;
	private double secondsElapsedVisual = 0;
	private double beatsElapsedExact = 1;
	private double secondsElapsedExact = 0;
	private double noteSecondsElapsed = 0;
	
	/// <summary>
	/// Length of one beat in seconds; tap times add it to secondsElapsed, so taps are placed one
	/// beat later than the raw song position.
	/// </summary>
	private double firstBeatInSeconds;
	
	//Order of Operations
	private double timeAtSongStart;
	private double lastTimeSync = 0;
	private float resyncFirst = 1;
	private float resyncEveryBeat = 16;
	private float resyncMinimumInterval = 1;
	
	private int[] sampleTimings;
	private int sampleTimingsNum = 0; //Sample Timings to Take
	private int missConsecutive = 0;
	
	//Gameplay Vars
	[NonSerialized]
	private static int INPUT = 0;
	/// <summary>
	/// The stage numbers must stay in this ascending order, because the code moves between rounds
	/// with testStage++ and compares stages with &lt; VIDEO and &lt; RESULTS.
	/// </summary>
	[NonSerialized]
	private static int INPUT_DOUBLE_TIME = 1;
	[NonSerialized]
	private static int VIDEO = 2;
	[NonSerialized]
	private static int RESULTS = 3;
	
	/// <summary>
	/// Input offset in seconds being measured; added to tap times from the second round on, and
	/// saved as the input offset in MakeDecision.
	/// </summary>
	private float tempOffset;
	/// <summary>
	/// Video offset in seconds being measured, either from taps in automatic mode or from the
	/// manual adjust buttons.
	/// </summary>
	private float tempVideoOffset;
	/// <summary>
	/// Stored autoOffset setting, switched off in Start and put back when leaving through
	/// MakeDecision.
	/// </summary>
	private bool previousAutoOffset;
	public Transform tapTextTrans;
	public GameObject touchInput;
	public Button touchButton;
	public AudioSource songSource;
	public AudioClip[] songClip;
	public TextMeshProUGUI[] textItems;
	public Transform videoNote;
	public Image videoNoteImage;
	public Image videoBaselineImage;
	public GameObject resultsWindow;
	public TextMeshProUGUI[] resultsLabels;
	public TextMeshProUGUI[] results;
	public GameObject resultsDecision;
	public GameObject manualVideoControls;
	public GameObject videoOffsetMode;
	public TextMeshProUGUI systemMessage;
	public TextMeshProUGUI debugMessage;
	public Transform systemMessageTrans;
	public GameObject videoBaseLine;
	private StringBuilder debugText = new StringBuilder();
	private bool manualVideoMode = true;
	private bool showedVideoSystemMessage;
	public TextMeshProUGUI currentVideoOffsetDisplay;
	public GameObject videoModeHideAuto;
	public GameObject videoModeHideManual;
	/// <summary>
	/// Fixed time of the latest ResetSong; taps and the beat animation trigger are ignored for
	/// three seconds after it.
	/// </summary>
	private double timeAtLastReset = 0;
	private string systemMessageText;
	
	public int testStage = 0;
	public float tapAnimBeatTime = 0f;

	//Player Data
	private bool hitDown = false;
	private double lastTap = 0;
	/// <summary>
	/// Tap times are in song seconds plus one beat (see TapPress); lastTap feeds the half-beat
	/// debounce.
	/// </summary>
	private double thisTap = 0;
	private double lastOffset = 0;
	private double beatAtLastTap = 0;
	
	private double timeAtCurrentBeat = 0;
	private double timeAtLastBeat = 0;
	private double timeAtNextBeat = 0;
	
	/// <summary>
	/// Signed offsets of recent taps to their nearest beat, capped at 15 entries in the first round
	/// and 45 later.
	/// </summary>
	private List<double> playerOffsets = new List<double>();
	private double playerOffset = 0;
	
	private double lastPointerEnter = 0;
	private double lastTapPress = 0;
	private int currentRCount = 0;
	
	private double estimatedTime = 0;
	private double estimatedTimeExact = 0;
	
	private double lastFixedTime = 0;
	
	//DeltaTime
	private float[] lastDelta = new float[30];
	/// <summary>
	/// Next slot written in the 30-entry lastDelta ring buffer.
	/// </summary>
	private int nextDelta;
	
	private double secondsElapsedOffset = 0;
	private double offsetTime;
	
	private int timingMethodErrors = 0;
	private double timeErrorThreshold = 0.05f;
	private int timingMethodErrorsAllowed = 1;
	private double timeValue = 0;
	
	private double notePosition;
	private double compareTime;
	private bool keyDown = false;
	private bool thisKeyDown;
	
	private float lastBeatsElapsed = 0;
	
	public void Awake() {
		instance = this;
		GlobalVars.ChangeState(state.calibration);
		Startup.loadCalibration = false;
		
		SaveData.SetInt("first-time-playing", 0);
		SaveData.Save();
		
		StartCoroutine(GlobalVars.instance.HideLoadingScreen());
		StartCoroutine(GlobalVars.instance.HideCompanyLogo());
	}
	
	public void OnDestroy()
	{
		// Only clears the static reference if it still points at this object, so a newer instance
		// is not unset.
		if (instance == this) instance = null;
	}
	
	public void OnHitVideoModeToggle() {
		SetVideoMode(!manualVideoMode);
	}
	
	/// <summary>
	/// Works only in manual video mode. The offset is clamped between zero and 80% of one beat,
	/// e.g. at 64 bpm the upper bound is 0.9375 × 0.8 = 0.75 s; the video song is then restarted so
	/// playback begins that far into the clip.
	/// </summary>
	public void OnHitAdjustVideoOffset(float adjustAmount) {
		if(manualVideoMode) {
			tempVideoOffset += adjustAmount;
			tempVideoOffset = Mathf.Clamp(tempVideoOffset, 0, ((1/bpm*60)*0.8f));
			currentVideoOffsetDisplay.text = (tempVideoOffset*1000).ToString("F0");
			
			LoadSong(2);
		}
	}
	
	/// <summary>
	/// Ends the manual video round: the current tempVideoOffset goes to the results screen with the
	/// music muted.
	/// </summary>
	public void OnHitConfirmManualOffset() {
		if(manualVideoMode) {
			testStage = RESULTS;
			songSource.volume = 0f;
			ShowResults();
		}
	}
	
	/// <summary>
	/// Manual mode starts from the saved video offset so the player adjusts from there; automatic
	/// mode starts from zero and measures by tapping. Either way the round restarts.
	/// </summary>
	public void SetVideoMode(bool manual) {
		tempVideoOffset = GlobalVars.instance.videoOffset;
		if(!manual) tempVideoOffset = 0;
		manualVideoMode = manual;
		if(manual) currentVideoOffsetDisplay.text = (tempVideoOffset*1000).ToString("F0");
		
		ResetSong();
	}
	
	/// <summary>
	/// Disables auto offset for the session, fills localized labels, hides the results and video
	/// parts, restarts the sound system and begins the first round.
	/// </summary>
	public void Start () {
		previousAutoOffset = GlobalVars.instance.autoOffset;
		GlobalVars.instance.autoOffset = false;
	
		InputOptions.instance.SetMaxMiss();
		textItems[0].text = Lang.Str("mob_calibration_header");
		textItems[1].text = Lang.Str("mob_calibration_button_audio");
		textItems[2].text = Lang.Str("mob_calibration_button_video");
		textItems[4].text = Lang.Str("mob_calibration_button_audio");
		
		//Make sure stuff is hidden by default
		touchInput.SetActive(false);
		resultsWindow.SetActive(false);
		resultsDecision.SetActive(false);
		touchButton = touchInput.GetComponent<Button>();
		textItems[1].gameObject.SetActive(true);
		textItems[4].gameObject.SetActive(true);
		textItems[2].gameObject.SetActive(false);
		videoNote.gameObject.SetActive(false);
		videoBaseLine.SetActive(false);
	
		tempOffset = 0;
		tempVideoOffset = 0;
		
		//Stop all music currently playing
		if(SoundManager.instance != null) {
			SoundManager.instance.StopAllMusic();
			StartCoroutine(SoundManager.instance.RestartSoundSystem());
		}
		
		SoundManager.instance.CheckVolume();
		
		// BeatCounter resets the visual clock once its error counter, raised by each frame off by
		// more than 100 ms and lowered by each frame within it, exceeds 5.
		timeErrorThreshold = 0.1f;
		timingMethodErrorsAllowed = 5;
		
		testStage = INPUT;
		
		ResetSong();
		
		if(Fader.instance != null) Fader.instance.FadeIn();
		touchInput.SetActive(true);
	}
	
	/// <summary>
	/// Restarts the current round: clears all tap data, sets up the UI and message for the stage
	/// and loads that stage's song. startReady stays false until the end, and Update, FixedUpdate
	/// and TapPress check it.
	/// </summary>
	public void ResetSong() {
		startReady = false;
		hitDown = false;
		thisTap = 0;
		lastTap = 0;
		lastOffset = 0;
		beatAtLastTap = 0;
		
		secondsElapsedOffset = 0;
		
		currentRCount = 0;
		
		timeAtLastBeat = 0;
		timeAtNextBeat = 0;
		
		playerOffset = 0;
		playerOffsets.Clear();
		
		estimatedTime = 0;
		
		timeSamples = 0;
		beatSamples = 0;
		
		manualVideoControls.SetActive(false);
		videoOffsetMode.SetActive(false);

		if(testStage == INPUT) systemMessageText = Lang.Str("mob_calibration_round1") + "\n" + Lang.Str("mob_calibration_header_audio") + "\n\n" + Lang.Str("mob_calibration_instructions_audio");
		else if (testStage == INPUT_DOUBLE_TIME) systemMessageText = Lang.Str("mob_calibration_round2") + "\n" + Lang.Str("mob_calibration_header_audio") + "\n\n" + Lang.Str("mob_calibration_instructions_audio") + "\n" + Lang.Str("mob_calibration_doublespeed");
		else if (testStage == VIDEO) {
			videoOffsetMode.SetActive(true);
			if(manualVideoMode) {
				videoModeHideAuto.SetActive(true);
				videoModeHideManual.SetActive(false);
				manualVideoControls.SetActive(true);
			} else {
				videoModeHideAuto.SetActive(false);
				videoModeHideManual.SetActive(true);
			}
			systemMessageText = Lang.Str("mob_calibration_round3") + "\n" + Lang.Str("mob_calibration_header_video") + "\n\n" + Lang.Str("mob_calibration_instructions_video");
		}
		
		if(testStage < VIDEO) {
			if(tapBeatAnimation == null) tapBeatAnimation = StartCoroutine(AnimateTapText());
		} else {
			if(tapBeatAnimation != null) {
				StopCoroutine(tapBeatAnimation);
				tapBeatAnimation = null;
			}
		}
		Helpers.ClearSystemMessage();
		// The video round message is shown once; later resets in that round skip it until a
		// non-video round clears the flag.
		if(testStage != VIDEO || !showedVideoSystemMessage) StartCoroutine(Helpers.ShowSystemMessage(systemMessageText, 4f, 0f, systemMessage, systemMessageTrans, this));
		
		if(testStage == VIDEO) {
			textItems[1].gameObject.SetActive(false);
			textItems[4].gameObject.SetActive(false);
			textItems[2].gameObject.SetActive(true);
			videoNote.gameObject.SetActive(true);
			SetVideoNoteColor(Color.white);
			videoBaseLine.SetActive(true);
			// In manual video mode the tap button is disabled, since the offset comes from the
			// adjust buttons instead.
			SetTouchButtonActive(!manualVideoMode);
			showedVideoSystemMessage = true;
		} else {
			textItems[1].gameObject.SetActive(true);
			textItems[4].gameObject.SetActive(true);
			textItems[2].gameObject.SetActive(false);
			videoNote.gameObject.SetActive(false);
			videoBaseLine.SetActive(false);
			SetTouchButtonActive(true);
			showedVideoSystemMessage = false;
		}
		
		if(testStage == INPUT) LoadSong(0);
		else if (testStage == INPUT_DOUBLE_TIME) LoadSong(1);
		else if (testStage == VIDEO) LoadSong(2);
		
		// Starts the three-second grace period checked by TapPress and by the beat animation
		// trigger in Update.
		timeAtLastReset = PreciseTime.fixedTime;
		
		startReady = true;
	}
	
	public void SetTouchButtonActive(bool active) {
		touchButton.interactable = active;
		touchButton.GetComponent<Image>().enabled = active;
		
		// textItems[2] is shown only when the button is active and the round is VIDEO.
		textItems[2].gameObject.SetActive((!active ? false : testStage == VIDEO));
	}
	
	/// <summary>
	/// Stops the source, picks the clip (an index past the array uses the last clip), sets volume
	/// and start position, then resets the beat and time counters from musicOffset.
	/// </summary>
	public void LoadSong(int songIndex) {
		songSource.Stop();
		
		if(songIndex >= songClip.Length) songIndex = songClip.Length-1;
		songSource.clip = songClip[songIndex];
		
		// The automatic video round is silent so taps follow the moving note alone; manual mode
		// plays audio so the player can line the note up with it.
		if(testStage == RESULTS) songSource.volume = 0f;
		else if(testStage == VIDEO) songSource.volume = (!manualVideoMode ? 0f : 1f);
		else songSource.volume = 1f;
		songSource.Play();
		
		// In manual video mode the clip starts tempVideoOffset seconds in, so the audio runs that
		// much ahead of the beat counters, which still start at musicOffset.
		if(manualVideoMode && songIndex == 2) {
			if(tempVideoOffset > 0) songSource.time = tempVideoOffset;
		} else songSource.time = 0;
		
		// Each clip has a fixed tempo: clips 0 and 2 at 64 bpm (0.9375 s per beat) and clip 1 at
		// 128 bpm (0.46875 s per beat).
		if(songIndex == 0) bpm = 64;
		else if(songIndex == 1) bpm = 128;
		else if(songIndex == 2) bpm = 64;
		
		secondsElapsed = musicOffset;
		secondsElapsedExact = musicOffset;
		secondsElapsedVisual = musicOffset;
		
		// Beats are seconds × bpm/60, e.g. an offset of 0.5 s at 64 bpm starts the count at about
		// 0.533 beats.
		beatsElapsed = musicOffset * (1f/(60f/bpm));
		beatsElapsedExact = musicOffset * (1f/(60f/bpm));
		
		timeAtSongStart = songSource.time;
		
		timeSamples = songSource.timeSamples;
		lastTimeSamples = songSource.timeSamples;
		estimatedTime = songSource.timeSamples/musicFrequency;
		estimatedTimeExact = songSource.timeSamples/musicFrequency;
		
		musicFrequency = songSource.clip.frequency;
		firstBeatInSeconds = 1f/(bpm/60f);
		
		lastFixedTime = PreciseTime.fixedTime;
		
		// Must run after bpm and musicFrequency are set, since both feed the samples-per-beat
		// value.
		SetSamples();
	}
	
	/// <summary>
	/// Each frame scales the tap text from 1 to 2 and fades it from 0.5 alpha to 0 over half a beat
	/// since tapAnimBeatTime; Lerp clamps, so it rests at full size and invisible until Update
	/// marks the next beat. The half-beat length uses the bpm at the moment the coroutine starts.
	/// </summary>
	public IEnumerator AnimateTapText() {
		double tapAnimTime = 1f/(bpm/60f)/2;
		double tapAnimEndTime = tapAnimTime;
		
		while(enabled)
		{
			Vector3 scale = tapTextTrans.localScale;
			scale.x = Mathf.Lerp(1f, 2f, (float)((PreciseTime.unscaledTime - tapAnimBeatTime) / tapAnimEndTime));
			tapTextTrans.localScale = scale;
			scale = tapTextTrans.localScale;
			scale.y = Mathf.Lerp(1f, 2f, (float)((PreciseTime.unscaledTime - tapAnimBeatTime) / tapAnimEndTime));
			tapTextTrans.localScale = scale;
			Color textColor = textItems[1].color;
			textColor.a = Mathf.Lerp(0.5f, 0, (float)((PreciseTime.unscaledTime - tapAnimBeatTime) / tapAnimEndTime));
			textItems[1].color = textColor;
			yield return null;
		}
	}
	
	/// <summary>
	/// Marks the first touch button as held and tapped for InputOptions and records the press time,
	/// adding the measured input offset after the first round.
	/// </summary>
	public void TapOnPointerEnter() {
		InputOptions.instance.neonTouchButtons[0] = 1;
		InputOptions.instance.neonButtonsTouchTap[0] = 1;
		
		lastPointerEnter = PreciseTime.time;
		if(testStage == VIDEO || testStage == INPUT_DOUBLE_TIME) lastTapPress = secondsElapsed + tempOffset + firstBeatInSeconds;
		else lastTapPress = secondsElapsed + firstBeatInSeconds;
	}
	
	public void TapOnPointerExit() {
		// The held flag is left set while the game is paused or when the exit arrives at the same
		// time value as the enter.
		if(PreciseTime.timeScale != 0 && lastPointerEnter != PreciseTime.time) InputOptions.instance.neonTouchButtons[0] = 0;
	}
	
	/// <summary>
	/// Number of agreeing taps needed to finish a round: 10 in the first round, 30 afterwards.
	/// </summary>
	public int GetThreshold() {
		return (testStage == INPUT ? 10 : 30);
	}
	
	/// <summary>
	/// Fraction of that number reached so far, e.g. 6 agreeing taps in the first round give 0.6.
	/// </summary>
	public float GetConfidence() {
		var threshold = GetThreshold()*1f;
		var rCount = currentRCount*1f;
		return (currentRCount / threshold);
	}
	
	/// <summary>
	/// Measures one tap against the nearest beat and records it. Presses are ignored while held,
	/// before the round is ready, and in the first three seconds after a reset.
	/// </summary>
	public void TapPress() {
		if(hitDown || !startReady || (PreciseTime.fixedTime-timeAtLastReset) < 3f) return;
		
		hitDown = true;
		
		if(testStage == VIDEO) thisTap = secondsElapsed + tempOffset + firstBeatInSeconds;
		else if(testStage == INPUT_DOUBLE_TIME) thisTap = secondsElapsed + tempOffset + firstBeatInSeconds;
		else thisTap = secondsElapsed + firstBeatInSeconds;
		
		// Taps less than half a beat after the previous counted tap are dropped, e.g. within 0.234
		// s at 128 bpm.
		if(thisTap < lastTap + 1f/(bpm/60f)/2f) return;
		
		beatAtLastTap = beatsElapsed;
	
		// The offset is the signed distance from the tap to the closer of the two beat times from
		// BeatCounter; positive means the tap came before that beat. E.g. a tap at 3.70 with beats
		// at 3.75 and 4.6875 gives +0.05 s.
		if(Math.Abs(thisTap - timeAtLastBeat) > Math.Abs(thisTap - timeAtNextBeat)) lastOffset = timeAtNextBeat - thisTap;
		else lastOffset = timeAtLastBeat - thisTap;
		
		if(playerOffsets.Count < 1) playerOffset = 0;
		playerOffsets.Add(lastOffset);
		
		// Mean of all stored offsets, then a count of offsets whose squared distance from the mean
		// is under 0.001, i.e. within about 31.6 ms; confidence accumulates their sum.
		float averageOffset = 0f;
		int i;
		for(i = 0; i < playerOffsets.Count; i++) averageOffset = (float)(averageOffset + playerOffsets[i]);
		averageOffset /= playerOffsets.Count;
		
		float confidence = 0f;
		
		int count = 0;
		double varianceThreshold = 0.001f;
		for(i = 0; i < playerOffsets.Count; i++) {
			float val = (float)playerOffsets[i];
			float varianceResult = val-averageOffset;
			varianceResult *= varianceResult;
			
			if(varianceResult < varianceThreshold) {
				count++;
				confidence += val;
			}
		}
		
		currentRCount = count;
		var minCount = GetThreshold();
		var cutOffCount = (testStage == INPUT ? 15 : 45);
		// Only the oldest entry is dropped once the list exceeds 15 or 45, so the window slides;
		// the count above was taken before this removal.
		if(playerOffsets.Count > cutOffCount) playerOffsets.RemoveAt(0);

		lastTap = thisTap;

		// When enough taps agree, their mean becomes playerOffset and the round advances.
		if(count >= minCount) {
			confidence /= count;
			playerOffset = confidence;
			if(testStage == INPUT) AdvancePhase();
			else if(testStage == INPUT_DOUBLE_TIME) AdvancePhase();
			else if(testStage == VIDEO) AdvancePhase();
		}
	}
	
	/// <summary>
	/// The second round's taps already include tempOffset, so its result is a correction added on
	/// top: e.g. 0.040 s after round one and -0.010 s in round two give 0.030 s. The tapped video
	/// round's result becomes the video offset.
	/// </summary>
	public void AdvancePhase() {
		testStage++;
		if(testStage == INPUT_DOUBLE_TIME) {
			tempOffset = (float)playerOffset;
			ResetSong();
		} else if(testStage == VIDEO) {
			tempOffset = (float)(tempOffset + playerOffset);
			SetVideoMode(manualVideoMode);
		} else if(testStage == RESULTS) {
			tempVideoOffset = (float)playerOffset;
			ShowResults();
		}
	}
	
	public void TapRelease() {
		// Re-arms TapPress for the next press.
		hitDown = false;
	}
	
	/// <summary>
	/// Fills the results in milliseconds: saved video and input offsets, the signed change from
	/// them (printed as +12, -7 or 0), and the new values; the keep, redo or save choice appears
	/// 1.5 s later through ShowDecision.
	/// </summary>
	public void ShowResults() {
		manualVideoControls.SetActive(false);
		videoOffsetMode.SetActive(false);
		touchInput.SetActive(false);
		
		Invoke("ShowDecision", 1.5f);

		results[0].text = (GlobalVars.instance.videoOffset*1000).ToString("F0");
		results[1].text = (GlobalVars.instance.inputOffset*1000).ToString("F0");
		results[2].text = ((tempVideoOffset*1000)-(GlobalVars.instance.videoOffset*1000)).ToString("+#;-#;0");
		results[3].text = ((tempOffset*1000)-(GlobalVars.instance.inputOffset*1000)).ToString("+#;-#;0");
		results[4].text = (tempVideoOffset*1000).ToString("F0");
		results[5].text = (tempOffset*1000).ToString("F0");
		
		resultsWindow.SetActive(true);
	}
	
	public void ShowDecision() {
		resultsDecision.SetActive(true);
		systemMessageTrans.gameObject.SetActive(false);
	}
	
	public void MakeDecision(int choice) {
		resultsWindow.SetActive(false);
		resultsDecision.SetActive(false);
		//0 = keep existing setting, go to main menu
		//1 = redo test
		//2 = save new setting, go to main menu
		if(choice == 0) {
			// Restores the auto offset setting saved in Start before leaving without saving.
			GlobalVars.instance.autoOffset = previousAutoOffset;
			InputOptions.instance.SetMaxMiss();
			SceneManager.LoadScene(HelperConsts.TRANSITION_SCENE);
			SceneManager.LoadScene(HelperConsts.SERVICE_SCENE);
		} else if (choice == 1) {
			// Redo starts again from the first round with both measured offsets cleared.
			tempOffset = 0;
			tempVideoOffset = 0;
			touchInput.SetActive(true);
			testStage = INPUT;
			ResetSong();
		} else if (choice == 2) {
			GlobalVars.instance.inputOffset = tempOffset;
			GlobalVars.instance.videoOffset = tempVideoOffset;
			GlobalVars.instance.SaveSettings();
			GlobalVars.instance.autoOffset = previousAutoOffset;
			InputOptions.instance.SetMaxMiss();
			SceneManager.LoadScene(HelperConsts.TRANSITION_SCENE);
			SceneManager.LoadScene(HelperConsts.SERVICE_SCENE);
		}
	}
	
	public void SetSamples() {
		beatSamples = musicFrequency / (bpm / 60);
		beatSamp = musicFrequency * (bpm / 60);
	}
	
	/// <summary>
	/// For note move methods other than samples and absoluteAndSamples, smooths the song time: the
	/// estimate advances by frame delta and is pulled toward the playhead only when it lags behind,
	/// by 1% of the gap up to 25 ms and fully beyond that. E.g. estimate 10.000 s and playhead
	/// 10.010 s give 10.0001 s.
	/// </summary>
	public void CalcEstimatedTimeSamples() {
		if(GlobalVars.instance.noteMoveMethod != moveMethod.samples && GlobalVars.instance.noteMoveMethod != moveMethod.absoluteAndSamples) {
			double realTime = songSource.timeSamples / musicFrequency;
			if(!startTimeEstimate) {
				startTimeEstimate = true;
				estimatedTime = realTime;
			} else {
				estimatedTime += PreciseTime.deltaTime;
				double timeDelta = realTime - estimatedTime;
				if(timeDelta > 0) {
					float mod = 0.01f;
					if(Math.Abs(timeDelta) > 0.025f) mod = 1f;
					estimatedTime += (timeDelta * mod);
				}
			}
			timeSamples = estimatedTime * musicFrequency;
		} else timeSamples = songSource.timeSamples;
	}
	
	/// <summary>
	/// Same smoothing on the fixed timestep, except the estimate is corrected whether it is ahead
	/// of or behind the playhead.
	/// </summary>
	public void CalcEstimatedTimeSamplesExact() {
		if(GlobalVars.instance.noteMoveMethod != moveMethod.samples && GlobalVars.instance.noteMoveMethod != moveMethod.absoluteAndSamples) {
			double realTime = songSource.timeSamples / musicFrequency;
			if(!startTimeEstimate) {
				startTimeEstimate = true;
				estimatedTimeExact = realTime;
			} else {
				estimatedTimeExact += PreciseTime.fixedDeltaTime;
				double timeDelta = realTime - estimatedTimeExact;
				float mod = 0.01f;
				if(Math.Abs(timeDelta) > 0.025f) mod = 1f;
				estimatedTimeExact += (timeDelta * mod);
			}
			timeSamplesExact = estimatedTimeExact * musicFrequency;
			
			lastFixedTime = PreciseTime.fixedTime;
		} else timeSamplesExact = songSource.timeSamples;
	}
	
	/// <summary>
	/// Average of the 30 stored frame deltas; slots not yet written count as zero.
	/// </summary>
	public float AverageDeltaTime() {
         float result = 0f;
         for (int i = 0; i < lastDelta.Length; i++) result += lastDelta[i];
         return (result / lastDelta.Length);
    }
    
    /// <summary>
    /// Writes the current delta into the ring buffer and wraps the index back to 0 after the last
    /// slot.
    /// </summary>
    public void WriteDeltaTime() {
         lastDelta[nextDelta] = (float)PreciseTime.deltaTime;
         nextDelta++;
         if (nextDelta >= lastDelta.Length) nextDelta = 0;
    }
	
	/// <summary>
	/// Advances beat and second counters by the sample distance since the previous frame, keeps
	/// secondsElapsedVisual following the chosen note move method, and updates the beat times used
	/// by TapPress and AnimateNote. Update must store lastTimeSamples afterwards for the next delta
	/// to be right.
	/// </summary>
	public void BeatCounter() {
		timeValue = PreciseTime.time;
		
		if(songSource.isPlaying) {
			beatsElapsed += ((timeSamples-lastTimeSamples) / beatSamples);
			secondsElapsed += ((timeSamples-lastTimeSamples) / musicFrequency);
			
			noteSecondsElapsed = secondsElapsed + firstBeatInSeconds;
			
			if(GlobalVars.instance.noteMoveMethod == moveMethod.smoothdelta) {
				secondsElapsedVisual += PreciseTime.smoothDeltaTime;
				if(Math.Abs(secondsElapsedVisual - secondsElapsed) > timeErrorThreshold) {
					timingMethodErrors++;
					if(timingMethodErrors > timingMethodErrorsAllowed) secondsElapsedVisual = secondsElapsed;
				} else if(timingMethodErrors > 0) {
					timingMethodErrors--;
				}
			} else if(GlobalVars.instance.noteMoveMethod == moveMethod.absolutetime || GlobalVars.instance.noteMoveMethod == moveMethod.absoluteAndSamples) {
				// Absolute mode derives visual time from the clock; when it drifts past the
				// threshold often enough, secondsElapsedOffset is recomputed so the visual time
				// matches the sample time again.
				secondsElapsedVisual = timeValue - timeAtSongStart - secondsElapsedOffset;
				offsetTime = secondsElapsedVisual - secondsElapsed;
				if(Math.Abs(offsetTime) > timeErrorThreshold) {
					timingMethodErrors++;
					if(timingMethodErrors > timingMethodErrorsAllowed) secondsElapsedOffset = timeValue - timeAtSongStart - secondsElapsed;
				} else if(timingMethodErrors > 0) {
					timingMethodErrors--;
				}
			} else if(GlobalVars.instance.noteMoveMethod == moveMethod.samples) {
				secondsElapsedVisual = secondsElapsed;
			}

			// Both beat times come from beatsElapsed rounded to the nearest whole beat n, as n and
			// n+1 beats in seconds; e.g. 3.6 beats at 64 bpm gives n = 4, so 3.75 s and 4.6875 s.
			timeAtLastBeat = (Mathf.RoundToInt((float)beatsElapsed)) / (bpm/60f);
			timeAtNextBeat = (Mathf.RoundToInt((float)beatsElapsed)+1) / (bpm/60f);
			timeAtCurrentBeat = beatsElapsed / (bpm/60f);
		}
	}
	
	/// <summary>
	/// Fixed-step counterpart fed by timeSamplesExact; FixedUpdate stores lastTimeSamplesExact
	/// afterwards.
	/// </summary>
	public void BeatCounterExact() {
		if(songSource.isPlaying) {
			beatsElapsedExact += ((timeSamplesExact-lastTimeSamplesExact) / beatSamples);
			secondsElapsedExact += ((timeSamplesExact-lastTimeSamplesExact) / musicFrequency);
		}
	}
	
	/// <summary>
	/// Tints the baseline, not the note, keeping the note image's current alpha.
	/// </summary>
	public void SetVideoNoteColor(Color colorToSet) {
		float alpha = videoNoteImage.color.a;
		colorToSet.a = alpha;
		
		videoBaselineImage.color = colorToSet;
	}
	
	/// <summary>
	/// Places the video note by the distance from the current beat time to the closer beat time, at
	/// 2400 units per second, e.g. 0.05 s past the beat moves it to y = -120. In manual mode the
	/// baseline turns red when the next frame would reach the next beat.
	/// </summary>
	public void AnimateNote() {
		double absVideoNote = Math.Abs(timeAtCurrentBeat - timeAtLastBeat);
		double absVideoNoteNext = Math.Abs(timeAtCurrentBeat - timeAtNextBeat);
		if(absVideoNote < absVideoNoteNext) compareTime = timeAtLastBeat;
		else compareTime = timeAtNextBeat;
		
		if(manualVideoMode) {
			bool predictiveDebug = (timeAtCurrentBeat+PreciseTime.deltaTime) >= timeAtNextBeat;
			SetVideoNoteColor(predictiveDebug ? Color.red : Color.white);
		}
		
		notePosition = timeAtCurrentBeat - compareTime;
		notePosition *= -2400f;
		Vector3 notePos = videoNote.localPosition;
		notePos.y = (float)notePosition;
		videoNote.localPosition = notePos;
	}

	/// <summary>
	/// Turns the first five tap buttons into press and release edges: a press calls TapPress and
	/// disables the touch button, a release calls TapRelease and re-enables it 0.1 s later.
	/// </summary>
	public void GetInput() {
		thisKeyDown = false;
		for(var i = 0; i < 5; i++) {
			if(InputOptions.instance.neonButtonsTap[i] != 0) thisKeyDown = true;
		}
		
		if(!thisKeyDown && keyDown) {
			keyDown = false;
			TapRelease();
			
			Invoke("ButtonInteractableTrue", 0.1f);
		} else if (thisKeyDown && !keyDown) {
			keyDown = true;
			TapPress();
			touchButton.interactable = false;
		}
	}
	
	public void ButtonInteractableTrue() {
		touchButton.interactable = true;
	}
	
	/// <summary>
	/// Order matters: input, then time estimate, then beat counting, then storing lastTimeSamples
	/// for the next frame's delta.
	/// </summary>
	public void Update () {
		if(startReady) {
			GetInput();
			CalcEstimatedTimeSamples();
			BeatCounter();
			
			lastTimeSamples = timeSamples;
			
			// Button 8 skips the current round and keeps the saved value for it; on the results
			// screen it leaves without saving.
			if(InputOptions.instance.neonButtonsTap[8] == 1f) {
				if(testStage == INPUT) {
					testStage++;
					tempOffset = GlobalVars.instance.inputOffset;
					tempVideoOffset = 0;
					ResetSong();
				} else if(testStage == INPUT_DOUBLE_TIME) {
					testStage++;
					tempOffset = GlobalVars.instance.inputOffset;
					SetVideoMode(manualVideoMode);
				} else if(testStage == VIDEO) {
					testStage++;
					tempVideoOffset = GlobalVars.instance.videoOffset;
					ShowResults();
				} else if (testStage == RESULTS) {
					MakeDecision(0);
				}
			}
			
			// When a round's song ends, the round restarts from scratch and the collected taps are
			// lost.
			if(testStage < RESULTS && !songSource.isPlaying) ResetSong();
			if(testStage == VIDEO) AnimateNote();
			
			if(startReady && PreciseTime.fixedTime-timeAtLastReset >= 3f) {
				// A drop in the fractional beat marks a new whole beat, e.g. 2.97 to 3.02, which
				// restarts the tap text animation.
				if(beatsElapsed % 1 < lastBeatsElapsed % 1) tapAnimBeatTime = (float)PreciseTime.unscaledTime;
			}
			lastBeatsElapsed = (float)beatsElapsed;
		}
	}
	
	/// <summary>
	/// Keeps the fixed-step time estimate and beat counters, storing lastTimeSamplesExact after
	/// counting for the next step's delta.
	/// </summary>
	public void FixedUpdate () {
		if(startReady) {
			CalcEstimatedTimeSamplesExact();
			BeatCounterExact();
			
			lastTimeSamplesExact = timeSamplesExact;
		}
	}	
}

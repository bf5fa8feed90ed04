using UnityEngine;
using System.Collections;

public partial class RenderOptions : MonoBehaviour
{
	//this is the script that handles scene lighting and a couple effects.
	//to use it place one instance in the scene and put a reference to it in NoteObject, SingleGameController, and EditController.
	//then put instances for the scene lights and the world wheel renderer into the array in the inspector and refresh the NoteObject prefab if needed.

	public virtual void CalcEstimatedTimeSamplesExact ()
	{
		// The smoothed estimate is only built when the move method does not read samples directly.
		// The sample-based methods take the raw timeSamples in the else branch instead.
		if (GlobalVars.instance.noteMoveMethod != moveMethod.samples && GlobalVars.instance.noteMoveMethod != moveMethod.absoluteAndSamples) {
			//get songtime in samples, convert to seconds
			double newTimeSamplesExact = SoundManager.instance.musicPlayer [1].timeSamples / musicFrequency;
			// There is no previous estimate on the first call, so the raw sample time is the
			// starting point.
			if (!startTimeEstimate) {
				//the first update, there's nothing to estimate from so use the raw value
				startTimeEstimate = true;
				estimatedTimeExact = newTimeSamplesExact;
			} else if (!GlobalVars.editMode) {
				//perform the estimation
				if (!SoundManager.paused)
					estimatedTimeExact += PreciseTime.fixedDeltaTime; //increment what we think the time is
				// This is measured after the fixed-step increment, so it compares the predicted
				// time for this step with the sample clock.
				double songTimeError = newTimeSamplesExact - estimatedTimeExact; //calculate how far we are off
				float errorCorrectionAmt = 0.01f;
				// Small errors under 0.025 s are closed by 1% each fixed step, so an error of 0.01
				// s moves the estimate by 0.0001 s. Anything larger snaps the estimate fully onto
				// the sample clock in one step.
				if (System.Math.Abs (songTimeError) > .025f)
					errorCorrectionAmt = 1.0f;
				estimatedTimeExact += songTimeError * errorCorrectionAmt; //correct for the off amount by the correction value stored above
			} else
				estimatedTimeExact = newTimeSamplesExact; //in editmode now, so the value is accurate anyway. no need to redo. just set the value, we want to be able to jump back and forth with the edit controls

			//convert to samples, to replace the whole view for those updates. I would recommend just getting rid of the original timeSamples calc for the handling of the new one, but I'm wary of possibly breaking things in the process
			timeSamplesExact = (float)(estimatedTimeExact * musicFrequency);
			// Records which fixed step this estimate belongs to.
			lastFixedTime = PreciseTime.fixedTime;
		} else {
			//set timeSamples proper, for now. this is technically stupid, since what we've done is narrow down the accurate value to the millisecond, rather than 1/44100 of a second.
			//but I'm wary of breaking other things that rely on the imprecise values wrecking things here, so eh.
			timeSamples = SoundManager.instance.musicPlayer [1].timeSamples;
		}
	}

	public virtual void OnApplicationPause (bool pauseStatus)
	{
		if (pauseStatus && !GlobalVars.pauseState && !GlobalVars.replay && GlobalVars.playerstate == state.singlegame)
			GlobalVars.instance.PauseGame ();
	}

	public virtual float AverageDeltaTime ()
	{
		float ret = 0;
		for (int i = 0; i < lastDelta.Length; i++)
			ret += lastDelta [i];
		// Every slot is weighted equally, so the result is the plain mean of the buffer contents.
		return ret / lastDelta.Length;
	}

	public virtual void WriteDeltaTime ()
	{
		// The buffer is a ring that overwrites the oldest slot and wraps nextDelta back to 0 at
		// the end.
		lastDelta [nextDelta] = (float)PreciseTime.deltaTime;
		nextDelta++;
		if (nextDelta >= lastDelta.Length)
			nextDelta = 0;
	}

	public virtual void BeatCounter () //updates the beat/time counter
	{
		//update time
		timeValue = PreciseTime.time;
		if (GlobalVars.editMode && SoundManager.paused)
			timeInEditPause += PreciseTime.deltaTime;

		if (waitTimer <= 0) { //actually tick the timer for beat/second count
			if (SoundManager.instance.musicPlayer [1].isPlaying || GlobalVars.editMode) { //if the music is playing or we are editing
				//increment beatsElapsed, secondsElapsed based off the timeSamples value
				beatsElapsed = beatsElapsed + (timeSamples - lastTimeSamples) / beatSamples;
				song.beatsElapsed = beatsElapsed;
				// The same delta divided by the sample rate gives seconds. 44100 samples at 44100
				// Hz is 1 s.
				secondsElapsed = secondsElapsed + (timeSamples - lastTimeSamples) / musicFrequency;

				//Notemovemethod == smooth delta : keeps track by adding the smoothed delta time value every frame. smooth delta time reduces smearing. this is the best method when it's functional.
				//In the event of a bad smooth delta time value or if errors accumulate, the track will desync. using my current method, this is corrected in editmode instantly and across 3 seconds for singlegame (3 second timer set in singlegame playback controller).
				if (GlobalVars.instance.noteMoveMethod == moveMethod.smoothdelta) {
					secondsElapsedVisual = secondsElapsedVisual + PreciseTime.smoothDeltaTime;
					// A single out-of-range frame does not snap the visual time. It only snaps
					// once the error count passes timingMethodErrorsAllowed. Each in-range frame
					// takes one off the count, so isolated spikes decay.
					if (System.Math.Abs (secondsElapsedVisual - secondsElapsed) > timeErrorThreshold) {
						TimingMethodError ();
						if (timingMethodErrors > timingMethodErrorsAllowed)
							secondsElapsedVisual = secondsElapsed;
					} else if (timingMethodErrors > 0)
						timingMethodErrors = timingMethodErrors - 1;

				//Other moveminutMethods that work sometimes. It usually works fine when smoothdelta wouldn't or when non-skippy speeds are used, so why not.
				} else if (GlobalVars.instance.noteMoveMethod == moveMethod.absolutetime || GlobalVars.instance.noteMoveMethod == moveMethod.absoluteAndSamples) {
					// Wall-clock position in the song: time since song start, less time spent
					// paused in edit mode and the accumulated correction offset, plus editOffset.
					secondsElapsedVisual = timeValue - timeAtSongStart - timeInEditPause - secondsElapsedOffset + editOffset;

					offsetTime = secondsElapsedVisual - secondsElapsed;
					// Edit mode is excluded from error counting, so scrubbing never builds up
					// errors here.
					if (System.Math.Abs (offsetTime) > timeErrorThreshold && !GlobalVars.editMode) {
						TimingMethodError ();
						if (timingMethodErrors > timingMethodErrorsAllowed)
							secondsElapsedOffset = timeValue - timeAtSongStart - timeInEditPause - secondsElapsed + editOffset;
					} else if (timingMethodErrors > 0)
						timingMethodErrors = timingMethodErrors - 1;
				} else if (GlobalVars.instance.noteMoveMethod == moveMethod.samples) {
					//this could be actually dependent on Unity's weirds at some point, but for now it's just decent and never randomly quadruples in speed. 
					//Note positioning is always accurate as exists without perceptable error, unlike the other noteMoveMethods, so I guess it's fine.
					secondsElapsedVisual = secondsElapsed;
				}
			}
		}
	}

	public virtual void BeatCounterExact () {
		if (waitTimer <= 0) { //actually tick the timer for beat/second count
			if (SoundManager.instance.musicPlayer [1].isPlaying || GlobalVars.editMode) { //if the music is playing or we are editing
				//increment beatsElapsed, secondsElapsed based off the timeSamplesExact value
				beatsElapsedExact = beatsElapsedExact + (timeSamplesExact - lastTimeSamplesExact) / beatSamples;
				secondsElapsedExact = secondsElapsedExact + (timeSamplesExact - lastTimeSamplesExact) / musicFrequency;

				//Notemovemethod == fixed time : keeps track by adding the fixed delta time value every update.
				//If errors accumulate outside editmode, the track will desync to secondsElapsedExact.
				if (GlobalVars.instance.noteMoveMethod == moveMethod.fixedtime) {
					secondsElapsedVisual = secondsElapsedVisual + PreciseTime.fixedDeltaTime;
					// Edit mode is excluded, so jumping around in the editor never forces a snap.
					if (System.Math.Abs (secondsElapsedVisual - secondsElapsedExact) > timeErrorThreshold && !GlobalVars.editMode) {
						TimingMethodError ();
						if (timingMethodErrors > timingMethodErrorsAllowed)
							secondsElapsedVisual = secondsElapsedExact;
					} else if (timingMethodErrors > 0)
						timingMethodErrors = timingMethodErrors - 1;
				}
			}
		}
	}

	public virtual void TimingMethodError ()
	{
		timingMethodErrors++;
	}

	public virtual void TimingMethodErrorHeal ()
	{
		if (timingMethodErrors > 0) {
			timingMethodErrors--;
			// The method reschedules itself every 2 s while the count is positive, removing one
			// error each time. It stops rescheduling once the count reaches zero.
			CancelInvoke ("TimingMethodErrorHeal");
			Invoke ("TimingMethodErrorHeal", 2f);
		} else
			CancelInvoke ("TimingMethodErrorHeal");
	}

	public virtual IEnumerator TimingMethodReset ()
	{
		// The current method is saved so it can be restored after the cycle.
		lastMethod = GlobalVars.instance.noteMoveMethod;
		Debug.Log ("RenderOptions | TimingMethodReset(): too many moveMethod errors. Cycling through alternatives to attempt reset.");
		// The count is cleared before each switch, so errors from the previous method do not carry
		// over.
		timingMethodErrors = 0;
		//cycle through smoothdelta, fixedtime and absolutetime, then go back to lastMethod
		GlobalVars.instance.noteMoveMethod = moveMethod.smoothdelta;
		yield return new WaitForSeconds (.5f);
		timingMethodErrors = 0;
		GlobalVars.instance.noteMoveMethod = moveMethod.fixedtime;
		yield return new WaitForSeconds (.5f);
		timingMethodErrors = 0;
		GlobalVars.instance.noteMoveMethod = moveMethod.absolutetime;
		yield return new WaitForSeconds (.5f);
		// The cycle takes 1.5 s in total. Pending heal calls are dropped because the count is
		// zeroed anyway.
		CancelInvoke ("TimingMethodErrorHeal");
		timingMethodErrors = 0;
		GlobalVars.instance.noteMoveMethod = lastMethod;
	}

	public virtual void ResetWorldSpeed ()
	{
		worldSpinSpeed = worldSpinSpeedInitial;
		wheelSpeedInUse = false;
	}

	//function for effects to be able to use a more duration-based measure instead of beat-based. an 's' in the input marks it as seconds.
	public virtual float EffectTimeParse (string input)
	{
		float parsedSeconds;
		bool trueSeconds;
		// Any "s" anywhere marks the value as seconds, and every "s" is removed. At 120 bpm, "2"
		// gives 2 × 0.5 = 1 s, while "2s" gives 2 s.
		if (input.Contains ("s")) {
			input = input.Replace ("s", string.Empty);
			trueSeconds = true;
		} else
			trueSeconds = false;

		if (!float.TryParse (input, out parsedSeconds)) {
			// Unparseable input falls back to one second or one beat.
			return trueSeconds ? 1.0f : 1.0f * (60f / song.bpm);
		} else {
			return trueSeconds ? parsedSeconds : parsedSeconds * (60f / song.bpm);//beats * (seconds/beat) = seconds
		}
	}

	//light effect. takes a color and intensity along with durations for attack, sustain at those values, and release. mighty versatile.
	public virtual IEnumerator EffectWorldLight (int sides, Color color, float intensity, float attack, float sustain, float release)
	{
		// manualUse is false here, so the lock flags for the affected lights are waited on and
		// taken.
		yield return StartCoroutine(EffectWorldLight(sides, color, intensity, attack, sustain, release, false));
	}

		//actual code is here, have an extra parameter for manual use (e.g. strobe), which manages its own effects in use bools
	public virtual IEnumerator EffectWorldLight (int sides, Color color, float intensity, float attack, float sustain, float release, bool manualUse) 
	{
		//keeps track of which lights are lit from this effect. this stops several effects trying to modify the same light, bad things happen to the timing if they do.
		//mostly important for the wheel, and sufficient for the others.
		float vci = intensity / 4f; //video backgorund intensity, this is brighter than 4 tends to blow out
		// sides ≤ 0 covers the turn and wheel lights, ≤ -1 adds the sky, and ≤ -2 adds the video.
		// Positive values select a single target. Side 1 takes no lock.
		if (!manualUse) {
			if (sides <= 0 || sides == 2) {
				while (wheelLightsInUse)
					yield return null;
				wheelLightsInUse = true;
			}
			if (sides <= -1 || sides == 3) {
				while (skyLightsInUse)
					yield return null;
				skyLightsInUse = true;
			}
			if (sides <= -2 || sides == 4) {
				while (videoLightsInUse)
					yield return null;
				videoLightsInUse = true;
			}
		}

		double effectStartTime;
		if (attack > 0) { //attack time
			effectStartTime = PreciseTime.time;
			while (PreciseTime.time - effectStartTime < attack) {
				// t runs from 0 toward 1 over the attack.
				double t = (PreciseTime.time - effectStartTime) / attack; //the actual linear animation timer.
				if (sides <= 0 || sides == 1) //fow now, turn lights are separated because reasons relating to song blink being always on.
					//0:left, 1:right. included in the same flag as the world color
				{
					sceneLights [5].color = Color.Lerp (sceneLightsColorInitial [5], color, (float)t);
					sceneLights [5].intensity = Mathf.Lerp (sceneLightsIntensityInitial [5], intensity, (float)t);
				}
				if (sides <= 0 || sides == 2) //spinny wheel majig in the middle
				{
					sceneLights [4].color = Color.Lerp (sceneLightsColorInitial [4], color, (float)t);
					sceneLights [4].intensity = Mathf.Lerp (sceneLightsIntensityInitial [4], intensity, (float)t);
				}
				if ((sides <= 0 || sides == 1 || sides == 2) && GlobalVars.instance.lowQuality) {
					worldWheelRenderer.sharedMaterial.color = Color.Lerp (sceneLightsColorInitial [5], color, (float)t);
					// The wheel colour is darkened by intensity / 5, so an intensity of 5 gives
					// the full colour and 0 gives black.
					worldWheelRenderer.sharedMaterial.color = Color.Lerp (Color.black, worldWheelRenderer.sharedMaterial.color, Mathf.Lerp (sceneLightsIntensityInitial [5], intensity, (float)t) / 5);
				}


				if (sides <= -1 || sides == 3) //behind the video background, floating moon lighting
				{
					skyboxRenderer.sharedMaterial.color = Color.Lerp (skyboxColorInitial, color, (float)t);
					skyboxRenderer.sharedMaterial.color = new Color (skyboxRenderer.sharedMaterial.color.r, skyboxRenderer.sharedMaterial.color.g, skyboxRenderer.sharedMaterial.color.b, (float)Mathf.Lerp (skyboxColorInitial.a, intensity / 5, (float)t));
				}
				if (sides <= -2 || sides == 4) { //video background. used to be able to tint it, but that's changed. in a way, this is like really high intensity bloom that's just the foreground instead of all 'em lighter than white pixels.
					if (sides <= -2) {
						videoMaterial.color = Color.Lerp (Color.white, new Color (vci, vci, vci, vci), (float)t);
						videoMaterial.color = new Color (videoMaterial.color.r, videoMaterial.color.g, videoMaterial.color.b, vci);
					} else {
						videoMaterial.color = Color.Lerp (Color.white, color, (float)t);
						videoMaterial.color = new Color (videoMaterial.color.r, videoMaterial.color.g, videoMaterial.color.b, intensity / 4);
					}
				}
				yield return null;
			}
		}

		//set up the sustain based off the effect intensity and colors. also initializes these values in case sustain is 0, which would mean the base attack light effect doesn't stay on.
		effectStartTime = PreciseTime.time;
		// The target values are applied even when attack is skipped, so they hold during sustain.
		if (sides <= 0 || sides == 1) {
			sceneLights [5].color = color;
			sceneLights [5].intensity = intensity;
		}
		if (sides <= 0 || sides == 2) {
			sceneLights [4].color = color;
			sceneLights [4].intensity = intensity;
		}
		if ((sides <= 0 || sides == 1 || sides == 2) && GlobalVars.instance.lowQuality) {
			worldWheelRenderer.sharedMaterial.color = color;
			worldWheelRenderer.sharedMaterial.color = Color.Lerp (Color.black, worldWheelRenderer.sharedMaterial.color, intensity / 5);
		}
		if (sides <= -1 || sides == 3) {
			skyboxRenderer.sharedMaterial.color = color;
			skyboxRenderer.sharedMaterial.color = new Color (skyboxRenderer.sharedMaterial.color.r, skyboxRenderer.sharedMaterial.color.g, skyboxRenderer.sharedMaterial.color.b, (float)intensity / 5);
		}
		if (sides <= -2 || sides == 4) {
			if (sides <= -2) {
				videoMaterial.color = new Color (vci, vci, vci, vci);
				videoMaterial.color = new Color (videoMaterial.color.r, videoMaterial.color.g, videoMaterial.color.b, vci);
			} else {
				videoMaterial.color = color;
				videoMaterial.color = new Color (videoMaterial.color.r, videoMaterial.color.g, videoMaterial.color.b, intensity / 4);
			}
		}

		while (PreciseTime.time - effectStartTime < sustain) //sustain as defined
			yield return null;


		if (sustain < 0) { //technically this is not doing what it says on the tin rn but whatever just use an attack or sustain of 0f
			//set the initial colors to after they are all applied for the sustain
			if (sides <= 0 || sides == 1) {
				// These become the new baseline that the release and the restore step fade back
				// to.
				sceneLightsColorInitial [5] = color;
				sceneLightsIntensityInitial [5] = intensity;
			}
			if (sides <= 0 || sides == 2) {
				sceneLightsColorInitial [4] = color;
				sceneLightsIntensityInitial [4] = intensity;
			}
			if (sides <= -1 || sides == 3) {
				skyboxColorInitial = color;
				skyboxColorInitial.a = intensity / 5;
			}
			if (sides <= -2 || sides == 4) {
				if (sides <= -2) {
					videoScreenColorInitial = new Color (vci, vci, vci, vci);
					videoScreenIntensityInitial = vci;
				} else {
					videoScreenColorInitial = color;
					videoScreenIntensityInitial = intensity;
				}
			}
		}

		if (release > 0) { //release time
			effectStartTime = PreciseTime.time;
			while (PreciseTime.time - effectStartTime < release) { //reverse it from above to the initial colors
				// effectT runs from 1 down to 0, fading from the effect colour back to the
				// baseline.
				double effectT = 1 - (PreciseTime.time - effectStartTime) / release;
				if (sides <= 0 || sides == 1) {
					sceneLights [5].color = Color.Lerp (sceneLightsColorInitial [5], color, (float)effectT);
					sceneLights [5].intensity = Mathf.Lerp (sceneLightsIntensityInitial [5], intensity, (float)effectT);
				}
				if (sides <= 0 || sides == 2) {
					sceneLights [4].color = Color.Lerp (sceneLightsColorInitial [4], color, (float)effectT);
					sceneLights [4].intensity = Mathf.Lerp (sceneLightsIntensityInitial [4], intensity, (float)effectT);
				}
				if ((sides <= 0 || sides == 1 || sides == 2) && GlobalVars.instance.lowQuality) {
					worldWheelRenderer.sharedMaterial.color = Color.Lerp (sceneLightsColorInitial [5], color, (float)effectT);
					worldWheelRenderer.sharedMaterial.color = Color.Lerp (Color.black, worldWheelRenderer.sharedMaterial.color, Mathf.Lerp (sceneLightsIntensityInitial [5], intensity, (float)effectT) / 5);
				}


				if (sides <= -1 || sides == 3) {
					skyboxRenderer.sharedMaterial.color = Color.Lerp (skyboxColorInitial, color, (float)effectT);
					skyboxRenderer.sharedMaterial.color = new Color (skyboxRenderer.sharedMaterial.color.r, skyboxRenderer.sharedMaterial.color.g, skyboxRenderer.sharedMaterial.color.b, (float)Mathf.Lerp (skyboxColorInitial.a, intensity / 5, (float)effectT));
				}
				if (sides <= -2 || sides == 4) {
					if (sides <= -2) {
						videoMaterial.color = Color.Lerp (Color.white, new Color (vci, vci, vci, vci), (float)effectT);
						videoMaterial.color = new Color (videoMaterial.color.r, videoMaterial.color.g, videoMaterial.color.b, vci);
					} else {
						videoMaterial.color = Color.Lerp (Color.white, color, (float)effectT);
						videoMaterial.color = new Color (videoMaterial.color.r, videoMaterial.color.g, videoMaterial.color.b, intensity / 4);
					}
				}
				yield return null;
			}
		}

		//final step: make sure the initial values are back to what happen originally, in case something desynced them since we continually modify a single value (not initial, but stored in this script)
		if (release <= 0) {
			if (sides <= 0 || sides == 1) {
				sceneLights [5].color = sceneLightsColorInitial [5];
				sceneLights [5].intensity = sceneLightsIntensityInitial [5];
			}
			if (sides <= 0 || sides == 2) {
				sceneLights [4].color = sceneLightsColorInitial [4];
				sceneLights [4].intensity = sceneLightsIntensityInitial [4];
			}
			if ((sides <= 0 || sides == 1 || sides == 2) && GlobalVars.instance.lowQuality) {
				worldWheelRenderer.sharedMaterial.color = sceneLightsColorInitial [5];
				worldWheelRenderer.sharedMaterial.color = Color.Lerp (Color.black, worldWheelRenderer.sharedMaterial.color, sceneLightsIntensityInitial [5] / 5);
			}
			if (sides <= -1 || sides == 3)
				skyboxRenderer.sharedMaterial.color = skyboxColorInitial;
			
			if (sides <= -2 || sides == 4) {
				videoMaterial.color = videoScreenColorInitial;
				videoMaterial.color = new Color (videoMaterial.color.r, videoMaterial.color.g, videoMaterial.color.b, videoScreenIntensityInitial / 4);
			}
		}
		// Only the flags this call took are released.
		if (!manualUse) {
			if (sides <= 0 || sides == 2)
				wheelLightsInUse = false;
			if (sides <= -1 || sides == 3)
				skyLightsInUse = false;
			if (sides <= -2 || sides == 4)
				videoLightsInUse = false;
		}
	}

	public virtual IEnumerator EffectStrobe (Color color, float duration, bool switching) //strobe light effect, no idea what timing values will be used so I'll leave that 2 frames each for now
	{
		double effectStartTime = PreciseTime.time;
		// The strobe holds the wheel flag itself. Its inner light calls pass manualUse, so they
		// neither wait on nor clear it.
		wheelLightsInUse = true;
		if (switching) {
			while (PreciseTime.time - effectStartTime < duration) { //don't actually need to Lerp these since they're 1 frame updates.
				if (GlobalVars.instance.lowQuality) {
					// In low quality the two sides alternate one after another. Otherwise one side
					// is started alongside while the other is waited on, so both change together.
					// Each hold lasts four frame deltas.
					yield return StartCoroutine(EffectWorldLight (1, color, 8f, 0f, (float)(PreciseTime.deltaTime * 4f), 0f, true));
					yield return StartCoroutine(EffectWorldLight (2, color, 0f, 0f, (float)(PreciseTime.deltaTime * 4f), 0f, true));
				} else {
					StartCoroutine(EffectWorldLight (1, color, 8f, 0f, (float)(PreciseTime.deltaTime * 4f), 0f, true));
					yield return StartCoroutine(EffectWorldLight (2, color, 0f, 0f, (float)(PreciseTime.deltaTime * 4f), 0f, true));
					StartCoroutine(EffectWorldLight (2, color, 8f, 0f, (float)(PreciseTime.deltaTime * 4f), 0f, true));
					yield return StartCoroutine(EffectWorldLight (1, color, 0f, 0f, (float)(PreciseTime.deltaTime * 4f), 0f, true));
				}
			}
		} else {
			while (PreciseTime.time - effectStartTime < duration) { //don't actually need to Lerp these since they're 1 frame updates.
				// Both halves hit every target (side 0) at intensity 8 and then 0, each held for
				// one frame delta.
				yield return StartCoroutine(EffectWorldLight (0, color, 8f, 0f, (float)PreciseTime.deltaTime, 0f, true));
				yield return StartCoroutine(EffectWorldLight (0, color, 0f, 0f, (float)PreciseTime.deltaTime, 0f, true));
			}
		}
		wheelLightsInUse = false;
	}

	public virtual void EffectGlitchStop ()
	{
		glitchEffect.enabled = false;
	}

	public virtual IEnumerator EffectWorldSpeedRamp (float intensity, float duration) //world wheel speed ramp
	{
		// The speed is captured before waiting for the lock, so the ramp starts from the speed at
		// call time.
		float initialWorldSpeed = worldSpinSpeed; //store initial speed
		double effectStartTime = PreciseTime.time;
		double effectEndTime = PreciseTime.time + duration;

		while (wheelSpeedInUse) //this counts the sync errors even if the ramp goes from and to the neutral speed, since realStartTime and Time.time's relation is dependent on the state of realStartTime, which can only be roughly sync corrected in editmode.
			yield return null;
		wheelSpeedInUse = true;
		// A reset queued by an earlier speed effect is cancelled, so it cannot snap the speed back
		// mid-effect.
		CancelInvoke ("ResetWorldSpeed");

		while (PreciseTime.time < effectEndTime) {
			// Yielding before computing means the last update lands with t close to 1.
			yield return null;
			double t = (PreciseTime.time - effectStartTime) / (effectEndTime - effectStartTime);
			worldSpinSpeed = Mathf.Lerp (initialWorldSpeed, initialWorldSpeed * intensity, (float)t);
		}
	// This restores the initial speed and frees wheelSpeedInUse.
	Invoke ("ResetWorldSpeed", 0f);
	}

	public virtual IEnumerator EffectWorldSpeed (float intensity, float duration) //world wheel speed static
	{
		double effectTimeStart = PreciseTime.time;

		while (wheelSpeedInUse) //this counts the sync errors even if the ramp goes from and to the neutral speed, since realStartTime and Time.time's relation is dependent on the state of realStartTime, which can only be roughly sync corrected in editmode.
			yield return null;
		wheelSpeedInUse = true;
		CancelInvoke ("ResetWorldSpeed");

		// The speed is scaled from the initial speed, not the current one.
		worldSpinSpeed = worldSpinSpeedInitial * intensity;
		while (PreciseTime.time < effectTimeStart + duration)
			yield return null;

		Invoke ("ResetWorldSpeed", 0f);
	}

	//effect pixelate, kind of chunky and superfamikom like
	public virtual IEnumerator EffectPixelate (float size, float aspect, Vector3 duration) //duration x is fadein curve, y is hold, z is fadeout. Generally only beginning or end are used, z is used for chorus.
	{
		// The inner effect is started but not waited on, so a caller's yield on this returns
		// immediately.
		StartCoroutine(EffectPixelate (size, aspect, duration, new Vector2 (0, 1)));
		return UnityScript.Lang.UnityRuntimeServices.EmptyEnumerator;
	}
	public virtual IEnumerator EffectPixelate (float size, float aspect, Vector3 duration, Vector2 colorCat) //duration x is attack, y is sustain, z is release. Generally only beginning or end are used, z is used for chorus.
	{
		
		while (pixelEffectInUse)
			yield return null;
		// Only one pixelate effect runs at a time. Later calls queue by polling each frame.
		pixelEffectInUse = true;

		pixelateEffect.enabled = true;
		double effectStartTime;
		if (duration.x > 0) { //attack time
			effectStartTime = PreciseTime.time;
			while (PreciseTime.time - effectStartTime < duration.x) {
				double t = (PreciseTime.time - effectStartTime) / duration.x;
				pixelateEffect.pixelationQuantity = Mathf.Lerp (0, size, (float)t);
				pixelateEffect.pixelationAspectRatio = Mathf.Lerp (1f, aspect, (float)t);
				yield return null;
			}
		}
		effectStartTime = PreciseTime.time;
		pixelateEffect.pixelationQuantity = size;
		pixelateEffect.pixelationAspectRatio = aspect;

		while (PreciseTime.time - effectStartTime < duration.y) //sustain
			yield return null;

		if (duration.z > 0) { //release time
			effectStartTime = PreciseTime.time;
			while (PreciseTime.time - effectStartTime < duration.z) { //reverse the above
				double effectT = 1 - (PreciseTime.time - effectStartTime) / duration.z;
				pixelateEffect.pixelationQuantity = Mathf.Lerp (0, size, (float)effectT);
				pixelateEffect.pixelationAspectRatio = Mathf.Lerp (1f, aspect, (float)effectT);
				yield return null;
			}
		}
		// Without a release time the pixelation drops straight back to none and an aspect ratio of
		// 1.
		if (duration.z <= 0) { //early in release case
			pixelateEffect.pixelationQuantity = 0;
			pixelateEffect.pixelationAspectRatio = 1f;
		}
		pixelateEffect.enabled = false;
		pixelEffectInUse = false;
	}

	//effect waterfall, average cave peoples level waterdrop
	public virtual IEnumerator EffectWaterfall (int textureType, float[] @params, Vector3 duration) //duration x is attack, y is sustain, z is release.
	{
		// 0: maxIntensity
		// 1: refractionDist
		// 2: refractionDistOffset
		// 3: dropletStrength
		// 4: aspectRatio
		// 5: rainStrength
		// 6: Intensity [0, 1]
		// 7: dropNormalStrength
		// 8: dropNormalTextureIndex
		// 9: viewportDistortion

		Color color;
		string n, wd;
		// At least 10 params are read. Each one runs its own attack, sustain and release in turn,
		// so the total time is 10 × (x + y + z).
		for (int i = 0; i < 10; i++) {
			color = new Color (@params[i], @params[i], @params[i]);
			// "D2" zero-pads the index, so 3 becomes "03".
			n = textureType.ToString ("D2");
			wd = "Images/WaterFilters/WaterDrops/" + n + "/Textures/DropNormals_Param" + i + "_" + n;
			yield return StartCoroutine(BloomAndFilters.LerpColors (Resources.Load (wd) as Texture, color, duration.x));
			yield return new WaitForSeconds (duration.y);
			yield return StartCoroutine(BloomAndFilters.LerpColors (Resources.Load (wd) as Texture, color, duration.z));
		}
	}

	public virtual IEnumerator EffectWarp (float[] @params, float duration)
	{
		while (warpEffectInUse)
			yield return null;
		warpEffectInUse = true;

		warpEffect.enabled = true;
		// At least 13 params are read, indices 0 to 12.
		warpEffect.HueShift = @params [0]; //float, adds to the final colour [0-1]
		warpEffect.HueMux = @params [1]; //float, multiplies the final colour [0-1]
		warpEffect.SatMux = @params [2]; //float, multiplies the final colour saturation [0-1]
		warpEffect.LumaMux = @params [3]; //float, multiplies the final colour brightness [0-1]
		warpEffect.HueTime = @params [4]; //float, affects the rotation of colour hue
		//warp textures swing from -0.25 to 0.25, so 1 gives a full +- 25% swing... from the centre of the screen... so it still covers neutral area
		warpEffect.WarpXScale = @params [5]; //float
		warpEffect.WarpYScale = @params [6]; //float
		warpEffect.WarpXSpeed = @params [7]; //float
		warpEffect.WarpYSpeed = @params [8]; //float
		warpEffect.WarpXPhase = @params [9]; //float
		warpEffect.WarpYPhase = @params [10]; //float

		warpEffect.WarpXTime = @params [11]; //float
		warpEffect.WarpYTime = @params [12]; //float

		double effectStartTime = PreciseTime.time;
		while (PreciseTime.time - effectStartTime < duration)
			yield return null;

		// Neutral values: zero for the additive and warp terms and 1 for the multipliers.
		warpEffect.HueShift = 0;
		warpEffect.HueMux = 1.0f;
		warpEffect.SatMux = 1.0f;
		warpEffect.LumaMux = 1.0f;
		warpEffect.HueTime = 0;

		warpEffect.WarpXScale = 0;
		warpEffect.WarpYScale = 0;
		warpEffect.WarpXSpeed = 0;
		warpEffect.WarpYSpeed = 0;
		warpEffect.WarpXPhase = 0;
		warpEffect.WarpYPhase = 0;
		warpEffect.WarpXTime = 0;
		warpEffect.WarpYTime = 0;

		warpEffect.enabled = false;
		warpEffectInUse = false;
	}
}

/*
 * Reads timed effect entries from the song's effect list as beats elapse, and turns each
 * comma-separated entry into either field updates or a coroutine that drives a screen or world
 * effect over time. DisplayEffects is meant to be called repeatedly, and effectLastParsed acts as
 * a cursor so each entry is consumed once. The dub rotate, dub zoom, dub color and sepia
 * coroutines wait on their own in-use flags, so effects of one kind run one after another, and
 * they shorten their duration or sustain by however long they waited. StartMusic and UpdateMusic
 * start or seek music player 1, then anchor timeAtSongStart to the precise clock once playback is
 * running.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using System.Collections;
using System.Collections.Generic;

public partial class RenderOptions : MonoBehaviour
{
	/// <summary>
	/// Consumes every entry that has come due since the last call, starting at effectLastParsed,
	/// and dispatches on the first field, the effect name; later fields are positional arguments.
	/// </summary>
	public virtual void DisplayEffects( )
	{
		// A null or empty list means no effects for this song, so the cursor is left untouched.
		if ( RuntimeServices.EqualityOperator(song.effectList, null) || song.effectList.Count <= 0 )
		{
			return;
		}
		if ( song.effectList.Count > effectLastParsed && song.effectList.Keys.Count > effectLastParsed )
		{
			// Keys are beat positions; the video offset in seconds is turned into beats with
			// 60/bpm. At 120 bpm a beat is 0.5 s, so an offset of 0.25 s is 0.5 beats, and at
			// beatsElapsed 10 every entry up to beat 9.5 fires. The loop stops at the first entry
			// whose key is still ahead, so later entries wait for a later call.
			while ( song.effectList.Count > effectLastParsed && (song.effectList.Keys.Count > effectLastParsed && song.effectList.Keys[effectLastParsed] <= beatsElapsed - GlobalVars.instance.videoOffset / (60.0f / song.bpm)) )
			{
				string[] x = song.effectList.Values[effectLastParsed].Split(char.Parse(","));
				// The cursor advances before the entry is checked, so an entry skipped by any
				// continue below is dropped for good and never retried.
				effectLastParsed++;
				if ( RuntimeServices.op_Equality(x, null) || x.Length <= 0 )
				{
					Debug.Log("WARNING: Effect #" + effectLastParsed + " is null or invalid.");
					break;
				}
				// Only the effect name is lowered, so its match ignores case; arguments such as
				// the light IDs "L" or "AV" stay case-sensitive.
				effectType = x[0].ToLower();
				float[] values = null;
				string s;
				s = effectType;
				if ( s == "dubwubhold" )
				{
					// colorExplosions gates dubwubhold, sun, glitch, pixelate, sepiagray,
					// waterfall and warp; with it off those entries are consumed without effect.
					if ( !GlobalVars.instance.colorExplosions )
					{
						continue;
					}
					if ( x.Length >= 2 )
					{
						// dubwubhold starts no coroutine; it only stores the parsed time in
						// effectMag.
						effectMag = EffectTimeParse(x[1]);
					}
				}
				else if ( s == "sun" )
				{
					if ( !GlobalVars.instance.colorExplosions )
					{
						continue;
					}
					// A sun entry with fewer than six fields falls through and changes nothing.
					if ( x.Length >= 6 )
					{
						effectColor = HelperMethods.HexToRGB(x[1]);
						effectDeltaIn = EffectTimeParse(x[2]);
						effectSustain = EffectTimeParse(x[3]);
						effectDeltaOut = EffectTimeParse(x[4]);
						// float.TryParse writes 0 to its out argument on failure, so each fallback
						// here and below has to reassign the default explicitly.
						if ( !float.TryParse(x[5], out effectMax) )
						{
							effectMax = 1.0f;
						}
						// The total lifetime is the sum of the three phases, e.g. 0.5 in + 2
						// sustain + 0.5 out gives effectRemaining 3.
						effectRemaining = effectDeltaIn + effectSustain + effectDeltaOut;
					}
				}
				else if ( s == "worldspeed" )
				{
					if ( x.Length >= 3 )
					{
						float multiplier = 0;
						// A multiplier that does not parse falls back to 1.
						if ( !float.TryParse(x[1], out multiplier) )
						{
							multiplier = 1.0f;
						}
						StartCoroutine(EffectWorldSpeed(multiplier, EffectTimeParse(x[2])));
					}
				}
				else if ( s == "worldlight" )
				{
					if ( x.Length < 7 )
					{
						continue;
					}
					// Maps the light ID letter to an index; an unrecognised ID leaves displayID at
					// 0, the same as "B".
					int displayID = 0;
					string wIDS = x[1];
					if ( wIDS == "L" )
					{
						displayID = 1;
					}
					else if ( wIDS == "R" )
					{
						displayID = 2;
					}
					else if ( wIDS == "B" )
					{
						displayID = 0;
					}
					else if ( wIDS == "A" )
					{
						displayID = -1;
					}
					else if ( wIDS == "AV" )
					{
						displayID = -2;
					}
					else if ( wIDS == "C" )
					{
						displayID = 3;
					}
					else if ( wIDS == "V" )
					{
						displayID = 4;
					}
					float intensity = 0;
					if ( !float.TryParse(x[3], out intensity) )
					{
						// An unparsable intensity falls back to the initial intensity stored at
						// index 3 of sceneLightsIntensityInitial, whatever ID was chosen.
						intensity = sceneLightsIntensityInitial[3];
					}
					// The three time fields x[4] to x[6] go to EffectWorldLight after the colour
					// and intensity.
					StartCoroutine(EffectWorldLight(displayID, HelperMethods.HexToRGB(x[2]), intensity, EffectTimeParse(x[4]), EffectTimeParse(x[5]), EffectTimeParse(x[6])));
				}
				else if ( s == "worldstrobe" )
				{
					if ( x.Length < 3 )
					{
						continue;
					}
					bool sync = false;
					// sync becomes true when a fourth field exists at all; its content is never
					// read.
					if ( x.Length >= 4 )
					{
						sync = true;
					}
					StartCoroutine(EffectStrobe(HelperMethods.HexToRGB(x[1]), EffectTimeParse(x[2]), sync));
				}
				else if ( s == "worldlightdefault" )
				{
					if ( x.Length < 5 )
					{
						continue;
					}
					int displayID = 0;
					string wIDS = x[1];
					if ( wIDS == "L" )
					{
						displayID = 1;
					}
					else if ( wIDS == "R" )
					{
						displayID = 2;
					}
					else if ( wIDS == "B" )
					{
						displayID = 0;
					}
					else if ( wIDS == "A" )
					{
						displayID = -1;
					}
					else if ( wIDS == "AV" )
					{
						displayID = -2;
					}
					else if ( wIDS == "C" )
					{
						displayID = 3;
					}
					else if ( wIDS == "V" )
					{
						displayID = 4;
					}
					float intensity = 0;
					if ( !float.TryParse(x[3], out intensity) )
					{
						intensity = sceneLightsIntensityInitial[3];
					}
					// Same parsing as worldlight, but only one time is read and -1 is passed for
					// the last two time arguments.
					StartCoroutine(EffectWorldLight(displayID, HelperMethods.HexToRGB(x[2]), intensity, EffectTimeParse(x[4]), -1, -1));
				}
				else if ( s == "glitch" )
				{
					if ( !GlobalVars.instance.colorExplosions )
					{
						continue;
					}
					if ( x.Length < 7 )
					{
						continue;
					}
					float intensity = 0f;
					float amount = 0.34f;
					float displace = -0.74f;
					float size = 1f;
					float hue = 0.021f;
					float duration = 4f;
					// The glitch component is switched on before parsing; EffectGlitchStop,
					// invoked at the end of this branch, is the only place here that can end it.
					glitchEffect.enabled = true;
					if ( !float.TryParse(x[1], out intensity) )
					{
						intensity = 0f;
					}
					if ( !float.TryParse(x[2], out amount) )
					{
						amount = 0.34f;
					}
					if ( !float.TryParse(x[3], out displace) )
					{
						displace = -0.74f;
					}
					if ( !float.TryParse(x[4], out size) )
					{
						size = 1f;
					}
					if ( !float.TryParse(x[5], out hue) )
					{
						hue = 0.021f;
					}
					// Below the difficulty threshold at index 3 the glitch is toned down:
					// intensity /4, amount /10, displace /3, hue /2, size unchanged. An amount of
					// 2 becomes 0.2.
					if ( Notefield.currentDifficultyDisplayed < Notefield.instance.difficultyThresholds[3] )
					{
						intensity /= 4;
						amount /= 10;
						displace /= 3;
						hue /= 2;
					}
					// Clamping runs after the scaling, so a request such as amount 80 still ends
					// at 5 at any difficulty.
					intensity = Mathf.Clamp(intensity, 0, 0.5f);
					amount = Mathf.Clamp(amount, 0, 5f);
					displace = Mathf.Clamp(displace, -2f, 2f);
					size = Mathf.Clamp(size, 1f, 100f);
					hue = Mathf.Clamp(hue, 0, 0.2f);
					glitchEffect.intensityMultiplier = amount;
					glitchEffect.glitchAmount = displace;
					glitchEffect.blockSize = size;
					glitchEffect.hueShift = hue;
					duration = EffectTimeParse(x[6]);
					// Schedules EffectGlitchStop by name after the parsed duration in seconds.
					Invoke("EffectGlitchStop", duration);
				}
				else if ( s == "worldspeedramp" )
				{
					if ( x.Length < 3 )
					{
						continue;
					}
					float multiplier;
					multiplier = 0f;
					if ( !float.TryParse(x[1], out multiplier) )
					{
						multiplier = 1.0f;
					}
					StartCoroutine(EffectWorldSpeedRamp(multiplier, EffectTimeParse(x[2])));
				}
				else if ( s == "dubcolor" )
				{
					if ( x.Length < 4 )
					{
						continue;
					}
					// The "auto" form needs four fields and reads intensity from x[2]; any other
					// first argument is treated as a hex colour and needs six fields.
					if ( x[1].ToLower() == "auto" )
					{
						float intensity = 0f;
						if ( !float.TryParse(x[2], out intensity) )
						{
							intensity = 1.0f;
						}
						// Intensity is clamped to 0..10 first, then halved below the threshold, so
						// 8 becomes 4.
						intensity = Mathf.Clamp(intensity, 0, 10f);
						if ( Notefield.currentDifficultyDisplayed < Notefield.instance.difficultyThresholds[3] )
						{
							intensity /= 2f;
						}
						StartCoroutine(EffectDubColorAuto(intensity, EffectTimeParse(x[3])));
					}
					else
					{
						if ( x.Length < 6 )
						{
							continue;
						}
						Color dubColor = HelperMethods.HexToRGB(x[1]);
						// The manual form passes x[3], x[4] and x[5] as attack, sustain and
						// release.
						StartCoroutine(EffectDubColor(dubColor, EffectTimeParse(x[3]), EffectTimeParse(x[4]), EffectTimeParse(x[5])));
					}
				}
				else if ( s == "dubzoom" )
				{
					if ( x.Length < 8 )
					{
						continue;
					}
					// Animation modes: 0 for any unrecognised name (one-way ramp), 1 for pingpong,
					// 2 for set (hold a fixed value).
					int animation = 0;
					switch ( x[1].ToLower() )
					{
					case "pingpong":
						animation = 1;
						break;
					case "set":
						animation = 2;
						break;
					}
					float[] numbers = new float[4];
					float loops = 0;
					if ( !float.TryParse(x[2], out numbers[0]) )
					{
						numbers[0] = 1.0f;
					}
					if ( !float.TryParse(x[3], out numbers[1]) )
					{
						numbers[1] = 1.0f;
					}
					if ( !float.TryParse(x[4], out numbers[2]) )
					{
						numbers[2] = 1.0f;
					}
					if ( !float.TryParse(x[5], out numbers[3]) )
					{
						numbers[3] = 1.0f;
					}
					if ( !float.TryParse(x[6], out loops) )
					{
						loops = 1;
					}
					// Only the two zoom values are clamped; the two squash values pass through
					// unclamped.
					numbers[0] = Mathf.Clamp(numbers[0], 0.02f, 10f);
					numbers[1] = Mathf.Clamp(numbers[1], 0.2f, 5f);
					if ( Notefield.currentDifficultyDisplayed < Notefield.instance.difficultyThresholds[3] )
					{
						// Below the threshold each value moves a quarter of the way from neutral
						// 1, e.g. zoom 3 becomes 1 + 0.25 × (3 − 1) = 1.5.
						numbers[0] = Mathf.Lerp(1.0f, numbers[0], 0.25f);
						numbers[1] = Mathf.Lerp(1.0f, numbers[1], 0.25f);
						numbers[2] = Mathf.Lerp(1.0f, numbers[2], 0.25f);
						numbers[3] = Mathf.Lerp(1.0f, numbers[3], 0.25f);
					}
					StartCoroutine(EffectDubZoom(animation, numbers[0], numbers[1], numbers[2], numbers[3], loops, EffectTimeParse(x[7])));
				}
				else if ( s == "dubrotate" )
				{
					if ( x.Length < 5 )
					{
						continue;
					}
					int animation = 0;
					switch ( x[1].ToLower() )
					{
					case "pingpong":
						animation = 1;
						break;
					case "set":
						animation = 2;
						break;
					}
					float amount = 0;
					float loops = 0;
					if ( !float.TryParse(x[2], out amount) )
					{
						amount = 0f;
					}
					if ( !float.TryParse(x[3], out loops) )
					{
						loops = 1.0f;
					}
					if ( Notefield.currentDifficultyDisplayed < Notefield.instance.difficultyThresholds[3] )
					{
						// Below the threshold angles over 30 are capped at 30 while smaller ones
						// are cut to a quarter, so 40 becomes 30 but 20 becomes 5 and -80 becomes
						// -20.
						if ( amount > 30 )
						{
							amount = 30;
						}
						else
						{
							amount = Mathf.Lerp(0, amount, 0.25f);
						}
					}
					StartCoroutine(EffectDubRotate(animation, amount, loops, EffectTimeParse(x[4])));
				}
				else if ( s == "pixelate" )
				{
					if ( !GlobalVars.instance.colorExplosions )
					{
						continue;
					}
					if ( x.Length < 6 )
					{
						continue;
					}
					float pixtemp;
					pixtemp = 0f;
					// Each numeric field is checked with TryParse and then parsed again; failures
					// fall back to 6 and 1, and x[3] to x[5] form the timing vector.
					StartCoroutine(EffectPixelate(!float.TryParse(x[1], out pixtemp) ? 6f : float.Parse(x[1]), !float.TryParse(x[2], out pixtemp) ? 1f : float.Parse(x[2]), new Vector3(EffectTimeParse(x[3]), EffectTimeParse(x[4]), EffectTimeParse(x[5]))));
				}
				else if ( s == "sepiagray" )
				{
					if ( !GlobalVars.instance.colorExplosions )
					{
						continue;
					}
					if ( x.Length < 7 )
					{
						continue;
					}
					float[] amounts = new float[3];
					if ( !float.TryParse(x[1], out amounts[0]) )
					{
						amounts[0] = 0;
					}
					if ( !float.TryParse(x[2], out amounts[1]) )
					{
						amounts[1] = 0;
					}
					if ( !float.TryParse(x[3], out amounts[2]) )
					{
						amounts[2] = 0;
					}
					// Only below the threshold are the amounts clamped (sepia and gray to 0..0.75,
					// invert to 0..0.25); at higher difficulties they pass through as written.
					if ( Notefield.currentDifficultyDisplayed < Notefield.instance.difficultyThresholds[3] )
					{
						amounts[0] = Mathf.Clamp(amounts[0], 0, 0.75f);
						amounts[1] = Mathf.Clamp(amounts[1], 0, 0.75f);
						amounts[2] = Mathf.Clamp(amounts[2], 0, 0.25f);
					}
					StartCoroutine(EffectSepiaGray(amounts[0], amounts[1], amounts[2], EffectTimeParse(x[4]), EffectTimeParse(x[5]), EffectTimeParse(x[6])));
				}
				else if ( s == "flowerlight" )
				{
					// flowerlight is gated by lowQuality rather than colorExplosions.
					if ( GlobalVars.instance.lowQuality )
					{
						continue;
					}
					if ( x.Length < 5 )
					{
						continue;
					}
					Color color = HelperMethods.HexToRGB(x[1]);
					StartCoroutine(FlowerEffect(color, new Vector3(EffectTimeParse(x[2]), EffectTimeParse(x[3]), EffectTimeParse(x[4]))));
				}
				else if ( s == "videolightpulseratedefault" )
				{
					if ( x.Length < 2 )
					{
						continue;
					}
					// The pulse-rate entries write straight into the fields; unparsable values
					// reset them to 2 for video and 1 for world and sky.
					if ( !float.TryParse(x[1], out videoLightPulseRateDefault) )
					{
						videoLightPulseRateDefault = 2f;
					}
				}
				else if ( s == "worldlightpulseratedefault" )
				{
					if ( x.Length < 2 )
					{
						continue;
					}
					if ( !float.TryParse(x[1], out worldLightPulseRateDefault) )
					{
						worldLightPulseRateDefault = 1.0f;
					}
				}
				else if ( s == "skylightpulseratedefault" )
				{
					if ( x.Length < 2 )
					{
						continue;
					}
					if ( !float.TryParse(x[1], out skyLightPulseRateDefault) )
					{
						skyLightPulseRateDefault = 1.0f;
					}
				}
				else if ( s == "waterfall" )
				{
					if ( !GlobalVars.instance.colorExplosions )
					{
						continue;
					}
					if ( x.Length < 10 )
					{
						continue;
					}
					// Pattern names map to types 0 to 5; an unknown name gives 0, the same as
					// wave_vert.
					int type = 0;
					string stemp;
					stemp = x[1].ToLower();
					if ( stemp == "wave_vert" )
					{
						type = 0;
					}
					else if ( stemp == "wave_horiz" )
					{
						type = 1;
					}
					else if ( stemp == "spike_horiz" )
					{
						type = 2;
					}
					else if ( stemp == "bar_horiz" )
					{
						type = 3;
					}
					else if ( stemp == "bar_vert" )
					{
						type = 4;
					}
					else if ( stemp == "longdots" )
					{
						type = 5;
					}
					else
					{
						type = 0;
					}
					values = new float[5];
					if ( !float.TryParse(x[2], out values[0]) )
					{
						values[0] = 0.5f;
					}
					if ( !float.TryParse(x[3], out values[1]) )
					{
						values[1] = 3f;
					}
					if ( !float.TryParse(x[4], out values[2]) )
					{
						values[2] = 0;
					}
					if ( !float.TryParse(x[5], out values[3]) )
					{
						values[3] = 1f;
					}
					if ( !float.TryParse(x[6], out values[4]) )
					{
						values[4] = 0.05f;
					}
					if ( Notefield.currentDifficultyDisplayed < Notefield.instance.difficultyThresholds[3] )
					{
						// Below the threshold only the first value is cut to a quarter, e.g. 0.5
						// becomes 0.125.
						values[0] = Mathf.Lerp(0, values[0], 0.25f);
					}
					StartCoroutine(WaterfallEffect(type, values, new Vector3(EffectTimeParse(x[7]), EffectTimeParse(x[8]), EffectTimeParse(x[9]))));
				}
				else if ( s == "warp" )
				{
					if ( !GlobalVars.instance.colorExplosions )
					{
						continue;
					}
					// The short form reads up to x[5], so it needs at least six fields.
					if ( x.Length < 6 )
					{
						continue;
					}
					values = new float[13];
					if ( !float.TryParse(x[1], out values[0]) )
					{
						values[0] = 0;
					}
					if ( !float.TryParse(x[2], out values[1]) )
					{
						values[1] = 1.0f;
					}
					if ( !float.TryParse(x[3], out values[2]) )
					{
						values[2] = 1.0f;
					}
					if ( !float.TryParse(x[4], out values[3]) )
					{
						values[3] = 1.0f;
					}
					if ( !float.TryParse(x[5], out values[4]) )
					{
						values[4] = 0;
					}
					// Fourteen or more fields fill all thirteen values; shorter entries leave
					// values 5 to 12 at 0.
					if ( x.Length >= 14 )
					{
						if ( !(values.Length > 5) || !float.TryParse(x[6], out values[5]) )
						{
							values[5] = 0;
						}
						if ( !(values.Length > 6) || !float.TryParse(x[7], out values[6]) )
						{
							values[6] = 0;
						}
						if ( !(values.Length > 7) || !float.TryParse(x[8], out values[7]) )
						{
							values[7] = 0;
						}
						if ( !(values.Length > 8) || !float.TryParse(x[9], out values[8]) )
						{
							values[8] = 0;
						}
						if ( !(values.Length > 9) || !float.TryParse(x[10], out values[9]) )
						{
							values[9] = 0;
						}
						if ( !(values.Length > 10) || !float.TryParse(x[11], out values[10]) )
						{
							values[10] = 0;
						}
						if ( !(values.Length > 11) || !float.TryParse(x[12], out values[11]) )
						{
							values[11] = 0;
						}
						if ( !(values.Length > 12) || !float.TryParse(x[13], out values[12]) )
						{
							values[12] = 0;
						}
					}
					else
					{
						values[5] = 0;
						values[6] = 0;
						values[7] = 0;
						values[8] = 0;
						values[9] = 0;
						values[10] = 0;
						values[11] = 0;
						values[12] = 0;
					}
					if ( values.Length >= 7 && Notefield.currentDifficultyDisplayed < Notefield.instance.difficultyThresholds[3] )
					{
						// Below the threshold only values 5 and 6 are scaled to a quarter.
						values[5] = Mathf.Lerp(0, values[5], 0.25f);
						values[6] = Mathf.Lerp(0, values[6], 0.25f);
					}
					// The duration always comes from the last field, whatever the entry's length,
					// e.g. x[13] in a fourteen-field entry.
					StartCoroutine(EffectWarp(values, EffectTimeParse(x[x.Length - 1])));
				}
			}
		}
	}
	
	/// <summary>
	/// Waits for any running rotate to finish, subtracts the wait from duration (4 s with a 1 s
	/// wait leaves 3 s), then runs the requested loops on the shared dubstepEffect.
	/// </summary>
	public virtual System.Collections.IEnumerator EffectDubRotate( int animationType, float rotate, float loops, float duration )
	{
		double startupTime = PreciseTime.time;
		while ( dubRotateInUse )
		{
			yield return 0;
		}
		duration = (float) (duration - (PreciseTime.time - startupTime));
		dubRotateInUse = true;
		dubstepEffect.enabled = true;
		double lastLoopStartTime = default(double);
		int loopsComplete = 0;
		// Loops are compared against a float, so 1.5 loops runs two passes. Pingpong splits each
		// loop into four legs, 0 to rotate to 0 to -rotate to 0, hence the /4: 8 s over 2 loops
		// gives 1 s per leg.
		float eachLoopDuration = duration / loops;
		double t = default(double);
		if ( animationType == 1 )
		{
			eachLoopDuration /= 4f;
		}
		while ( loopsComplete < loops )
		{
			lastLoopStartTime = PreciseTime.time;
			while ( PreciseTime.time - lastLoopStartTime < eachLoopDuration )
			{
				if ( animationType == 2 )
				{
					dubstepEffect.Rotate = rotate;
				}
				else
				{
					t = (PreciseTime.time - lastLoopStartTime) / eachLoopDuration;
					// Mode 0 ramps from 0 to rotate each loop and snaps back to 0 at the start of
					// the next.
					dubstepEffect.Rotate = Mathf.Lerp(0, rotate, (float) t);
				}
				// dubstepEffect is shared with the zoom and colour coroutines, any of which
				// disables it when it ends, so it is re-enabled every frame while this one runs.
				dubstepEffect.enabled = true;
				yield return 0;
			}
			if ( animationType == 1 )
			{
				lastLoopStartTime = PreciseTime.time;
				while ( PreciseTime.time - lastLoopStartTime < eachLoopDuration )
				{
					t = (PreciseTime.time - lastLoopStartTime) / eachLoopDuration;
					dubstepEffect.Rotate = Mathf.Lerp(rotate, 0, (float) t);
					dubstepEffect.enabled = true;
					yield return 0;
				}
				lastLoopStartTime = PreciseTime.time;
				while ( PreciseTime.time - lastLoopStartTime < eachLoopDuration )
				{
					t = (PreciseTime.time - lastLoopStartTime) / eachLoopDuration;
					dubstepEffect.Rotate = Mathf.Lerp(0, -rotate, (float) t);
					dubstepEffect.enabled = true;
					yield return 0;
				}
				lastLoopStartTime = PreciseTime.time;
				while ( PreciseTime.time - lastLoopStartTime < eachLoopDuration )
				{
					t = (PreciseTime.time - lastLoopStartTime) / eachLoopDuration;
					dubstepEffect.Rotate = Mathf.Lerp(-rotate, 0, (float) t);
					dubstepEffect.enabled = true;
					yield return 0;
				}
			}
			loopsComplete++;
		}
		// Resets the angle and disables the shared component; any other dub coroutine still
		// running re-enables it on its next frame.
		dubstepEffect.Rotate = 0;
		dubRotateInUse = false;
		dubstepEffect.enabled = false;
	}
	
	/// <summary>
	/// Same queue-then-loop structure as EffectDubRotate, but drives zoom amount and aspect ratio
	/// together from their start to their end values.
	/// </summary>
	public virtual System.Collections.IEnumerator EffectDubZoom( int animationType, float zoom, float zoom2, float squash, float squash2, float loops, float duration )
	{
		double startupTime = PreciseTime.time;
		while ( dubZoomInUse )
		{
			yield return 0;
		}
		duration = (float) (duration - (PreciseTime.time - startupTime));
		dubZoomInUse = true;
		dubstepEffect.enabled = true;
		double lastLoopStartTime = default(double);
		int loopsComplete = 0;
		float eachLoopDuration = duration / loops;
		if ( animationType == 1 )
		{
			// Pingpong plays forward then back in each loop, so each half gets half the loop time.
			eachLoopDuration /= 2;
		}
		float startZoom = default(float);
		float endZoom = default(float);
		float startSquash = default(float);
		float endSquash = default(float);
		double t = default(double);
		startZoom = zoom;
		endZoom = zoom2;
		startSquash = squash;
		endSquash = squash2;
		while ( loopsComplete < loops )
		{
			lastLoopStartTime = PreciseTime.time;
			while ( PreciseTime.time - lastLoopStartTime < eachLoopDuration )
			{
				if ( animationType == 2 )
				{
					dubstepEffect.ZoomAmount = startZoom;
					dubstepEffect.ZoomAspectRatio = startSquash;
				}
				else
				{
					t = (PreciseTime.time - lastLoopStartTime) / eachLoopDuration;
					dubstepEffect.ZoomAmount = Mathf.Lerp(startZoom, endZoom, (float) t);
					dubstepEffect.ZoomAspectRatio = Mathf.Lerp(startSquash, endSquash, (float) t);
				}
				dubstepEffect.enabled = true;
				yield return 0;
			}
			if ( animationType == 1 )
			{
				lastLoopStartTime = PreciseTime.time;
				while ( PreciseTime.time - lastLoopStartTime < eachLoopDuration )
				{
					t = (PreciseTime.time - lastLoopStartTime) / eachLoopDuration;
					dubstepEffect.ZoomAmount = Mathf.Lerp(endZoom, startZoom, (float) t);
					dubstepEffect.ZoomAspectRatio = Mathf.Lerp(endSquash, startSquash, (float) t);
					dubstepEffect.enabled = true;
					yield return 0;
				}
			}
			loopsComplete++;
		}
		// Zoom and aspect ratio are returned to 1, their neutral values, when the loops finish.
		dubstepEffect.ZoomAmount = 1;
		dubstepEffect.ZoomAspectRatio = 1;
		dubZoomInUse = false;
		dubstepEffect.enabled = false;
	}
	
	/// <summary>
	/// Shares dubColorInUse with EffectDubColor, so auto and manual colour effects queue behind
	/// each other.
	/// </summary>
	public virtual System.Collections.IEnumerator EffectDubColorAuto( float intensity, float duration )
	{
		double startupTime = PreciseTime.time;
		while ( dubColorInUse )
		{
			yield return 0;
		}
		duration = (float) (duration - (PreciseTime.time - startupTime));
		dubColorInUse = true;
		dubstepEffect.enabled = true;
		double effectStartTime = PreciseTime.time;
		dubstepEffect.rainbowBlainbo = intensity;
		// Clears any manual colour so only the rainbow intensity shows, then holds it for the
		// shortened duration.
		dubstepEffect.dubColorz = new Color(0, 0, 0, 0);
		while ( PreciseTime.time - effectStartTime < duration )
		{
			dubstepEffect.enabled = true;
			yield return 0;
		}
		dubstepEffect.rainbowBlainbo = 0;
		dubColorInUse = false;
		dubstepEffect.enabled = false;
	}
	
	/// <summary>
	/// Fades from transparent black to the colour, holds, then fades back. Time spent waiting for
	/// the flag comes out of the sustain only; a wait longer than the sustain makes it negative and
	/// skips the hold.
	/// </summary>
	public virtual System.Collections.IEnumerator EffectDubColor( Color color, float attack, float sustain, float release )
	{
		double startupTime = PreciseTime.time;
		while ( dubColorInUse )
		{
			yield return 0;
		}
		sustain = (float) (sustain - (PreciseTime.time - startupTime));
		dubColorInUse = true;
		dubstepEffect.enabled = true;
		double effectStartTime = PreciseTime.time;
		dubstepEffect.rainbowBlainbo = 0;
		double t = default(double);
		while ( PreciseTime.time - effectStartTime < attack )
		{
			t = (PreciseTime.time - effectStartTime) / attack;
			dubstepEffect.dubColorz = Color.Lerp(new Color(0, 0, 0, 0), color, (float) t);
			dubstepEffect.enabled = true;
			yield return 0;
		}
		effectStartTime = PreciseTime.time;
		while ( PreciseTime.time - effectStartTime < sustain )
		{
			dubstepEffect.dubColorz = color;
			dubstepEffect.enabled = true;
			yield return 0;
		}
		effectStartTime = PreciseTime.time;
		while ( PreciseTime.time - effectStartTime < release )
		{
			t = (PreciseTime.time - effectStartTime) / release;
			dubstepEffect.dubColorz = Color.Lerp(color, new Color(0, 0, 0, 0), (float) t);
			dubstepEffect.enabled = true;
			yield return 0;
		}
		dubColorInUse = false;
		dubstepEffect.enabled = false;
	}
	
	/// <summary>
	/// Same attack, sustain and release shape as EffectDubColor, applied to sepia, gray and invert
	/// together on sepiaGrayEffect.
	/// </summary>
	public virtual System.Collections.IEnumerator EffectSepiaGray( float sepiaAmount, float grayAmount, float invertAmount, float attack, float sustain, float release )
	{
		double startupTime = PreciseTime.time;
		while ( sepiaInUse )
		{
			yield return 0;
		}
		sustain = (float) (sustain - (PreciseTime.time - startupTime));
		sepiaInUse = true;
		sepiaGrayEffect.enabled = true;
		// Amounts start from 0 so the attack ramp begins from no effect.
		sepiaGrayEffect.SepiaAmount = 0;
		sepiaGrayEffect.GrayAmount = 0;
		sepiaGrayEffect.Invert = 0;
		double effectStartTime = PreciseTime.time;
		double t = default(double);
		while ( PreciseTime.time - effectStartTime < attack )
		{
			t = (PreciseTime.time - effectStartTime) / attack;
			sepiaGrayEffect.SepiaAmount = Mathf.Lerp(0, sepiaAmount, (float) t);
			sepiaGrayEffect.GrayAmount = Mathf.Lerp(0, grayAmount, (float) t);
			sepiaGrayEffect.Invert = Mathf.Lerp(0, invertAmount, (float) t);
			sepiaGrayEffect.enabled = true;
			yield return 0;
		}
		effectStartTime = PreciseTime.time;
		while ( PreciseTime.time - effectStartTime < sustain )
		{
			sepiaGrayEffect.SepiaAmount = sepiaAmount;
			sepiaGrayEffect.GrayAmount = grayAmount;
			sepiaGrayEffect.Invert = invertAmount;
			sepiaGrayEffect.enabled = true;
			yield return 0;
		}
		effectStartTime = PreciseTime.time;
		while ( PreciseTime.time - effectStartTime < release )
		{
			t = (PreciseTime.time - effectStartTime) / release;
			sepiaGrayEffect.SepiaAmount = Mathf.Lerp(sepiaAmount, 0, (float) t);
			sepiaGrayEffect.GrayAmount = Mathf.Lerp(grayAmount, 0, (float) t);
			sepiaGrayEffect.Invert = Mathf.Lerp(invertAmount, 0, (float) t);
			sepiaGrayEffect.enabled = true;
			yield return 0;
		}
		sepiaInUse = false;
		// All three amounts are zeroed before disabling so the next run starts clean.
		sepiaGrayEffect.SepiaAmount = 0;
		sepiaGrayEffect.GrayAmount = 0;
		sepiaGrayEffect.Invert = 0;
		sepiaGrayEffect.enabled = false;
	}
	
	/// <summary>
	/// Hides the loading screen, starts music player 1 and syncs the time samples to its current
	/// time before waiting for playback to begin.
	/// </summary>
	public virtual System.Collections.IEnumerator StartMusic()
	{
		GlobalVars.instance.HideLoadingScreenCRT();
		SoundManager.instance.PlayMusic(1);
		SetTimeSamples((double) SoundManager.instance.musicPlayer[1].time);
		while ( !SoundManager.instance.musicPlayer[1].isPlaying )
		{
			yield return 0;
		}
		// Once playing, timeAtSongStart is set from the precise clock minus the current music time;
		// lastGoodTime starts from the same value.
		timeAtSongStart = PreciseTime.time - SoundManager.instance.musicPlayer[1].time;
		lastGoodTime = timeAtSongStart;
	}
	
	public virtual System.Collections.IEnumerator UpdateMusic( double musicProgress )
	{
		// Seeks music player 1 and the time samples to musicProgress before anchoring the song
		// clock.
		SoundManager.instance.musicPlayer[1].time = (float) musicProgress;
		SetTimeSamples(musicProgress);
		while ( !SoundManager.instance.musicPlayer[1].isPlaying )
		{
			yield return 0;
		}
		// The anchor is the precise clock minus the seek position: at 100 s with progress 30 s,
		// timeAtSongStart becomes 70 s.
		timeAtSongStart = PreciseTime.time - musicProgress;
		lastGoodTime = timeAtSongStart;
	}
}

/*
 * Plays the game's music and sound effects through arrays of AudioSources, using one shared
 * instance. Each music track index has its own volume and fade state, which Update steps every
 * frame. FadeInMusic, FadeOutMusic and PlayMusic set targets and directions, and Update turns
 * these into AudioSource volumes. LoadMusic assigns clips, and PlayMusic waits for the clip data
 * to load before starting playback. The class also mutes tracks by screen and credit state, lifts
 * a low-pass filter after it is enabled, and can seek the menu music to a networked time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

[System.Serializable]
public class SoundManager : MonoBehaviour
{

	[System.NonSerialized]
	public static SoundManager instance;

	public AudioSource[] musicPlayer;
	public AudioSource[] sfxPlayer;
	public AudioClip[] sfxBank;
	public AudioClip[] musicBank;
	public AudioLowPassFilter musicLowPass;
	public Vector3 missEQ;
	public float restoreEQTime;
	public float[] volume;
	public float[] volumeMax;
	public int[] fadeDirection;
	public float[] fadeTimeRem;
	public float[] fadeTime;
	public bool[] loadMusic;
	double timeValue;
	[System.NonSerialized]
	public static bool paused;

	public void Awake ()
	{
		// Awake sets the shared instance and sizes the per-track arrays, so it must run before any
		// fade or play call indexes them.
		instance = this;

		//Create arrays of planned active AudioSources
		//for fading in and out
		volume = new float[musicPlayer.Length];
		volumeMax = new float[musicPlayer.Length];
		fadeDirection = new int[musicPlayer.Length];
		fadeTimeRem = new float[musicPlayer.Length];
		fadeTime = new float[musicPlayer.Length];
		loadMusic = new bool[musicPlayer.Length];

		RestartSound();



	}

	public void Start ()
	{
		AudioListener.pause = false;
	}

	public void RestoreEQ ()
	{
		musicLowPass.enabled = false;



	}

	public void Hit ()
	{
		RestoreEQ();
	}

	public void Miss (int missCategory)
	{
	}

	public void UpdateEQ ()
	{
			if (!musicLowPass.enabled)
				return;



			//Restore to normal sound
			musicLowPass.cutoffFrequency = musicLowPass.cutoffFrequency + 20000 * (float)(PreciseTime.deltaTime / restoreEQTime);
			if (musicLowPass.cutoffFrequency >= 20000)
				RestoreEQ();
	}

	public IEnumerator RestartSoundSystem ()
	{      

		// Drops the song sample and clears track 1 before unused assets are unloaded. The audio
		// system is then reset with its current configuration.
		GlobalVars.instance.song.sample = null;
	
		StopMusic(1, true);

		yield return Resources.UnloadUnusedAssets();

		
		AudioConfiguration audioConfig = new AudioConfiguration();
		audioConfig = AudioSettings.GetConfiguration ();
		AudioSettings.Reset (audioConfig);


	

	}

	public void RestartSound ()
	{




		for (int i = 0; i < musicPlayer.Length; i++) {
			musicPlayer [i].clip = null;

		}
		for (int i = 0; i < sfxPlayer.Length; i++) {
			sfxPlayer [i].clip = null;
			// Effect sources keep playing while AudioListener.pause is set.
			sfxPlayer [i].ignoreListenerPause = true;
		}


		AudioListener.volume = 1;
	}

	public void CheckVolume ()
	{
		// While a Service instance exists, the listener volume is left as it is.
		if (Service.instance != null)
			return;

		// Full volume needs both credit permission and recent activity (or the autoplay message
		// hidden). Otherwise it is scaled, e.g. volume 0.8 with volumeAttract 0.5 gives 0.4.
		if ((!GlobalVars.instance.needCreditsForVolume || InGameCredits.HasDefaultCredits() || GlobalVars.instance.freePlay) &&
			(GlobalVars.timeInactive < GlobalVars.instance.timeAttract || GlobalVars.instance.hideAutoplayMessage))
			AudioListener.volume = GlobalVars.instance.volume;
		else
			AudioListener.volume = GlobalVars.instance.volume * GlobalVars.instance.volumeAttract;

	}

	public void Update ()
	{
		//Fade in/out sound
		for (int i = 0; i < musicPlayer.Length; i++) {
			if (fadeDirection [i] != 0) {
				// fadeTimeRem moves toward 0 when fading out and toward fadeTime when fading in,
				// and it is clamped at the end.
				fadeTimeRem [i] += (float)PreciseTime.deltaTime * fadeDirection [i];

				if (fadeTimeRem [i] < 0 && fadeDirection [i] == -1) {
					fadeTimeRem [i] = 0;
					fadeDirection [i] = 0;
					// At the end of a fade-out, track 0 keeps playing silently, while other tracks
					// are stopped and rewound.
					if (i > 0) {
						musicPlayer [i].time = 0;
						musicPlayer [i].Stop ();
					}
				} else if (fadeTimeRem [i] > fadeTime [i] && fadeDirection [i] == 1) {
					fadeTimeRem [i] = fadeTime [i];
					fadeDirection [i] = 0;
				}

				// For a fade-in with fadeTime 2, after 1 s the volume is 0.5. For a fade-out from
				// 0.8, after 1 s it is 0.4.
				volume [i] = Mathf.Lerp (0, volumeMax [i], fadeTimeRem [i] / fadeTime [i]);
			}

			musicPlayer [i].volume = volume [i];


		}

		// playMenuMusic is read from the GlobalVars component on this same GameObject.
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex != 4)
			musicPlayer [0].mute = !GetComponent<GlobalVars> ().playMenuMusic;

	
	if(GlobalVars.playerscreen == screen.songselect)
		musicPlayer[1].mute = (!GlobalVars.instance.playAttract && !InGameCredits.HasNoCredits());
		else if(GlobalVars.playerscreen == screen.gameplay)
		UpdateEQ();
	}

	public void FadeInMusic (int track, float fadetime)
	{

		volumeMax [track] = 1;
		fadeTime [track] = fadetime;
		fadeTimeRem [track] = 0;
		fadeDirection [track] = 1;
	}

	public void FadeOutMusic (int track, float fadetime)
	{

		// The fade starts from the track's current volume, so fading a quiet track never jumps
		// louder.
		volumeMax [track] = musicPlayer [track].volume;
		fadeTime [track] = fadetime;
		fadeTimeRem [track] = fadeTime [track];
		fadeDirection [track] = -1;
	}

	// Silences a track: over the given seconds as FadeOutMusic does, or at once (and stopped) for 0.
	public void StopMusicVolume (int track, float seconds)
	{
		if (seconds > 0) {
			FadeOutMusic (track, seconds);
		} else {
			fadeDirection [track] = 0;
			volume [track] = 0;
			StopMusic (track);
		}
	}

	public void LoadMusic (musicclip mclip)
	{
		if (mclip == musicclip.songselect)
			StartCoroutine (LoadMusic (musicBank [0], 0));
		else if (mclip == musicclip.service)
			StartCoroutine (LoadMusic (musicBank [1], 1));
		else if (mclip == musicclip.redemption)
			StartCoroutine (LoadMusic (musicBank [2], 1));
	}

	public IEnumerator LoadMusic (AudioClip file, int track)
	{

		// Tracks above 0 are always stopped and cleared. Track 0 only gets the new clip if it is
		// not playing, so running menu music continues.
		if (track > 0) {
			if (musicPlayer [track].clip != null)
				musicPlayer [track].Stop ();
			musicPlayer [track].clip = null;
		}

		if (!musicPlayer [track].isPlaying)
			musicPlayer [track].clip = file;

		// Waits until the track has a clip whose data is fully loaded.
		while (musicPlayer [track].clip == null || musicPlayer [track].clip.loadState != AudioDataLoadState.Loaded)
			yield return null;
		
	}

	public void StopMusic (int track)
	{
		musicPlayer [track].Stop ();
	}

	public void StopMusic (int track, bool removeClip)
	{
		musicPlayer [track].Stop ();
		if (removeClip)
			musicPlayer [track].clip = null;
	}

	public void StopAllMusic ()
	{
		for (int i = 0; i < musicPlayer.Length; i++)
			StopMusic (i);
	}

	public void PlayMusic (int track)
	{
		timeValue = PreciseTime.time;
		StartCoroutine(PlayMusic(track, 0, false, false, false, true));
	}

	public IEnumerator PlayMusicLoop (int track)
	{
		yield return StartCoroutine(PlayMusic(track, 0, true, false, false, true));
	}

	public IEnumerator PlayMusic (int track, float delay, bool loop = false, bool fadein = false, bool fadeout = false, bool playFromStart = false)
	{

		loadMusic [track] = true;

		volumeMax [track] = 1;


		


		//Stop fading out if it is currently fading
		if (fadeDirection [track] == -1)
			fadeDirection [track] = 0;

		//Set looping
		if (loop)
			musicPlayer [track].loop = true;
		else
			musicPlayer [track].loop = false;



		//Set fade (if applicable) and start playback
		if (fadein)
			FadeInMusic (track, 2);
		else
			volume [track] = volumeMax [track];

	
		//If specified, fade out all other tracks that are playing


		if (fadeout) {
			for (int i = 0; i < musicPlayer.Length; i++) {

				// Only audible tracks other than the requested one are faded over 2 s or silenced
				// at once.
				if (musicPlayer [i].volume > 0 && i != track)
					FadeOutMusic (i, 2);
			}

		} else {
			for (int i = 0; i < musicPlayer.Length; i++) {


				if (musicPlayer [i].volume > 0 && i != track) {
					volume [i] = 0;
					fadeDirection [i] = 0;
				}
			}
		}

		loadMusic [track] = false;

		// Playback waits here until a clip is assigned and loaded, so PlayMusic can be started
		// before LoadMusic.
		while (musicPlayer [track].clip == null || musicPlayer [track].clip.loadState != AudioDataLoadState.Loaded) {
			yield return null;
		}

		if (loadMusic [track])
			yield break;



		if (playFromStart) {
			musicPlayer [track].Stop ();
			musicPlayer [track].time = 0;
		}

		try {
			musicPlayer [track].Play ();
		} catch (System.Exception e) {
			Debug.Log (e + ", trying again...");
			// On an exception the whole play request is restarted with the same arguments.
			StartCoroutine (PlayMusic (track, 0, loop, fadein, fadeout, playFromStart));
		}



	}

	public IEnumerator UpdateMenuMusicSync ()
	{
		if (!GlobalVars.online || !GlobalVars.onServer || UNETClient.instance.client == null ||
		   UNETClient.instance.client.connection == null)
			yield break;
		
		int syncReps = 1;
		int reps = 0;
		

		// With syncReps at 1, the position is set once, followed by one wait.
		while (reps < syncReps)
		{

			byte error = 0;
			if (!GlobalVars.online || !GlobalVars.onServer || UNETClient.instance.client == null ||
			   UNETClient.instance.client.connection == null)
				yield break;
			// Halves the round-trip time in milliseconds to get a one-way delay in seconds, e.g.
			// 80 ms gives 0.04 s.
			float averagePing = (float)NetworkTransport.GetCurrentRtt(UNETClient.instance.client.connection.hostId, UNETClient.instance.client.connection.connectionId, out error) / 1000 / 2;

			double transmissionNetTimeElapsed = UNETTime.GetTimePrecise() + UNETClient.firstPingOffset - averagePing;
			// Folds the estimated server time into the clip length. For example, 125 + 5.04 − 0.04
			// = 130 s on a 60 s clip gives 10 s.
			double musicProgressExact = (double)transmissionNetTimeElapsed % musicPlayer [0].clip.length;
			float musicProgress = (float)musicProgressExact;
			// A non-positive position is replaced with 0.01 s.
			if (musicProgress <= 0)
				musicProgress = 0.01f;

			if (!musicPlayer [0].isPlaying && GlobalVars.playerstate != state.redemption)
				StartCoroutine(PlayMusic(0, 0, true, true, true, false));
		
			musicPlayer [0].time = musicProgress;

			yield return new WaitForSeconds (GlobalVars.instance.menuMusicSyncRate);
			reps++;
		}
	}

	public void PlaySFX (int track, sfxclip clip)
	{
		PlaySFX (track, clip, 1, 1);
	}

	public void PlaySFX (int track, sfxclip clip, float cpitch, float cvolume)
	{
		AudioClip playClip = null;
		// Stopping first cuts any sound still playing on this source. The clip is chosen by the
		// enum's integer value as an index into sfxBank.
		sfxPlayer [track].Stop ();
		sfxPlayer [track].volume = cvolume;
		sfxPlayer [track].pitch = cpitch;
		playClip = sfxBank [(int)clip];
		sfxPlayer [track].PlayOneShot (playClip);
	}

	public void EditPauseResume()
	{
		// Toggles only track 1 and records the state in the static paused flag.
		if(!paused)
		{
			musicPlayer[1].Pause();
			paused = true;
		}
		else
		{
			musicPlayer[1].UnPause();
			paused = false;
		}
	}

}

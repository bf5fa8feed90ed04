using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using Array = UnityScript.Lang.Array;

// Out of the build (Game.csproj): another program's carousel loader, cut from SongSelect.Ordering.cs;
// it uses types that this game does not have (Song, LoadDifficulty, AudioManager, CarouselLocation,
// PlayerPrefStrings, GlobalVars.playerProfile, ...). This game loads its songs with LoadSongs (SongSelect.LoadSongs.cs).
public partial class SongSelect : MonoBehaviour
{

	public virtual IEnumerator LoadSongsAndCDs() {
		GlobalVars.playerLevel = GlobalVars.playerProfile != null ? GlobalVars.playerProfile.level : 1;

		instance.showCDCountMobile = Application.platform == RuntimePlatform.IPhonePlayer ? 20 : 8;

		instance.CDSpinIIRCoefficient = Application.platform == RuntimePlatform.IPhonePlayer ? 0.95f : 0.8f;
		instance.CDspinSpeed = Application.platform == RuntimePlatform.IPhonePlayer ? 4.5f : 5f; // desired steady-state spin speed
		instance.saveCarouselOrder = (Application.platform != RuntimePlatform.IPhonePlayer) || (GlobalVars.instance.allowAppRestart && instance.forceNextCarousel);
		instance.forceNextCarousel = false; // clear once used, defaults to false
		instance.moveTime = Application.platform == RuntimePlatform.IPhonePlayer ? 0.4f : 0.45f;
		instance.spinSpeedFactor = Application.platform == RuntimePlatform.IPhonePlayer ? 0.2f : 0.2f;
		instance.spinSpeedZ0 = 1.75f;
		instance.sampleDefaultFadeInTime = 1.5f;
		instance.sampleDefaultFadeOutTime = 0.5f;
		instance.speedDownFriction = 0.98f;

		Debug.Log("SongSelect moveTime: " + moveTime);

		instance.introPanning = true;

		instance.useIIRFilter = (Application.platform == RuntimePlatform.IPhonePlayer);
		instance.useZcurve = (Application.platform != RuntimePlatform.IPhonePlayer);

		print("useIIRfilter: " + useIIRFilter + ", useZcurve: " + useZcurve + ", saveCarouselOrder: " + saveCarouselOrder);

		Reset();


		int songCounter = 0;
		cdCount = instance.showCDCountMobile;
		// This is the distance one CD step covers, multiplied by half the number of songs in the
		// animation, which uses integer division. The start position moves left by that amount,
		// then the offset is cleared to 0. Example: showCDRange.x = 10, showCDCountPC = 5 and
		// songsInAnimation = 4 give 2 * 2 = 4 units.
		instance.originalNegOffsetX = (showCDRange.x / showCDCountPC) * (float)(songsInAnimation / 2);
		if (instance.originalNegOffsetX != 0) { // maintain constant initial spacing with increasing showCDCountPC and songsInAnimation
			instance.originalCDposition -= Vector3.right * instance.originalNegOffsetX;
			instance.originalNegOffsetX = 0;
		}
		print("instance.originalNegOffsetX: " + instance.originalNegOffsetX + ", instance.originalCDposition: " + instance.originalCDposition);
		print("instance.originalNegOffsetX: " + instance.originalNegOffsetX + ", instance.originalCDposition: " + instance.originalCDposition + ", new cd position: " + instance.CDposition);
		if (useIIRFilter)  //if mobile, override the center x position of CD spinning center.
			instance.CDposition = new Vector3 (0.5f * instance.originalNegOffsetX, instance.originalCDposition.y, instance.originalCDposition.z);
		print("instance.originalNegOffsetX: " + instance.originalNegOffsetX + ", instance.originalCDposition: " + instance.originalCDposition + ", new cd position: " + instance.CDposition);
		yield return new WaitForSeconds(Assets.instance.CD_DELAY);

		cdTransforms.Clear();
		songTransforms.Clear();

		for (int i = 0; i < instance.originalSongTransforms.Count; ++i) {
			instance.originalCDTransformCoordinates.Add(Vector4.one);
		}

		// Load song Prefabs in hmp folder and instantiate Prefabs
		List<string> dirs = AssetLoader.instance.GetSongPrefabDirectories("hmp/");
		dirs.Sort ();
		foreach (string dir in dirs) {
			print("Loading song from directory " + dir);
			if (dir.Contains("360"))
				print("\t360 Video - ignoring/skipping");
			else {
				yield return StartCoroutine(AssetLoader.instance.WaitForSongPrefabToLoad(dir, GlobalVars.instance.stereoAudio));

				GameObject songPrefab = AssetLoader.instance.GetSong(dir);

				if (songPrefab == null) {
					print("Can't load song: " + dir);
					continue;
				}

				// Only the second and later songs move the axis forward by CDposition, so the
				// first one spawns at the starting songPosition.
				if (songCounter > 0){
					instance.CDaxis.transform.position = CDaxis.transform.position + CDposition;
					instance.songPosition = CDaxis.transform.position;
				}

				var songClone = Instantiate(songPrefab, songPosition, Quaternion.Euler(Vector3.zero));
				Song songScript = (Song)songClone.GetComponent(typeof(Song));

				if (songScript == null || songScript.songInfo == null || songScript.songItemTransform == null) {
					print("Can't find song references");
					continue;
				}

				songScript.songItemTransform.parent = instance.songsContainer.transform;

				var cdClone = Instantiate(songScript.songCDPrefab, songPosition, Quaternion.Euler(Vector3.zero));
				cdClone.name = "CD: " + songCounter;
				GameObject cdTransform = cdClone.gameObject;
				cdTransform.transform.parent =instance.CDsContainer.transform;
				originalCdTransforms.Add(cdTransform.transform);

				originalSongTransforms.Add(songScript.songItemTransform);
				cdTransforms.Add(cdTransform.transform);
				// A new ID is the current count of songTransforms, which is cleared before this
				// loop and not filled inside it.
				int nextID = songTransforms.Count;
				
				songScript.songInfo.ID = nextID;

				SongItem songItemScript = ((SongItem)songScript.songItemTransform.GetComponent(typeof(SongItem)));
				songItemScript.ID = nextID;
				songItemScript.parent = songScript.songItemTransform.parent;
				songItemScript.middleObject = songScript.songItemTransform.gameObject;
				songItemScript.gameObject.SetActive(false);
				songItemScript.NewSong(songScript.songInfo.bannerFileName, songScript.songInfo.unlockLevel);

				yield return StartCoroutine(LoadInAssets(songScript.songInfo, songItemScript, cdTransform.transform));
				songInfoSortingList.Add(songScript.songInfo);
			}
		
			// The counter also goes up for skipped "360" directories, but not for prefabs that
			// fail to load or lack their references, because those paths hit continue first.
			songCounter++;
		}

		savedCarouselOrderList = new List<string>();
		if (saveCarouselOrder) {
			savedCarouselOrderList = PlayerPrefStrings.ReadStringList(PlayerPrefStrings.lastCarouselOrder, savedCarouselOrderList);
		}
		// In attract mode with recommendations switched on, the recommendation list replaces
		// whatever order was saved.
		if (GlobalVars.instance.isGemTimeAttract() && GlobalVars.instance.GetRecommendationsFeatureFlag() != "" && GlobalVars.instance.numRecommendations > 0)
		{
			savedCarouselOrderList = GlobalVars.recommendationsSongIDList;
			GlobalVars.songInfoCameFrom = "attract";
			if (GlobalVars.instance.stereoAudio) AudioManager.instance.PlayClip(AudioManager.instance.peek1_menu_audioclip);
			else AudioManager.instance.PlayClip(AudioManager.instance.select_menu);
		}

		// A saved or recommended order takes priority over a shuffle. Names that match no loaded
		// song are dropped, and loaded songs the list does not name get no slot here, so the list
		// can end up shorter than originalSongTransforms.
		if (savedCarouselOrderList.Count > 0){
			var stringify = string.Join(",", songInfoSortingList.Select(x => x.GetUniqueName()));
			Debug.Log("Loading: " + stringify);
			
			// Takes out the "attract" and "splash" markers and any empty entries, which are not
			// song names, before matching against the loaded songs.
			savedCarouselOrderList = savedCarouselOrderList.Where(x => !x.Equals("attract") && !x.Equals("splash") && !string.IsNullOrEmpty(x)).ToList();
			stringify = string.Join(",", savedCarouselOrderList);
			Debug.Log("Loading: " + stringify);
		
			List<SongInfo> newSongInfoSortingList = new List<SongInfo>();

			for (int i = 0; i < savedCarouselOrderList.Count; i++) {
				if (savedCarouselOrderList[i] == "" || savedCarouselOrderList[i] == null) continue;
				SongInfo matchingSongInfo = songInfoSortingList.FirstOrDefault(x => x.GetUniqueName() == savedCarouselOrderList[i]);
				if (matchingSongInfo != null) {
					newSongInfoSortingList.Add(matchingSongInfo);
				}
			}

			songInfoSortingList = newSongInfoSortingList;
		} else {
			Array shuffledSongInfos = new Array(songInfoSortingList.ToArray());
			RandomizeArray(shuffledSongInfos);
			songInfoSortingList = ((SongInfo[])shuffledSongInfos.ToBuiltin(typeof(SongInfo))).ToList();
		}

		// Copies the sorted song data into the spawned objects in slot order, so slot i now shows
		// songInfoSortingList[i] and not the prefab it was built from. The assets are loaded again
		// because the data in that slot has changed.
		for (int i = 0; i < songInfoSortingList.Count; i++) {
			Song songScript = (Song)originalSongTransforms[i].GetComponent(typeof(Song));
			songScript.songInfo.GetComponent<SongInfo>().CopyInfoFrom(songInfoSortingList[i]);
			yield return StartCoroutine(LoadInAssets(songScript.songInfo, songScript.songItemTransform.GetComponent<SongItem>(), originalCdTransforms[i]));
			
			Vector3 cdPosition = CDaxis.transform.position + CDposition;
			originalCdTransforms[i].position = cdPosition;

			SongInfo songInfo = songScript.songInfo;
			LoadDifficulty difficultyScript = songScript.songObject.GetComponentInChildren<LoadDifficulty>();
			print ("LoadDifficulty script when populating difficulty list: " + songScript.songObject.GetComponentInChildren<LoadDifficulty>());
			// These static lists are reset for each song so that one without a LoadDifficulty
			// component gets empty lists and does not inherit the previous song's values. The
			// songInfo then receives its own copies.
			LoadDifficulty.difficultySelections = new List<int>();
			LoadDifficulty.difficultyDisplays = new List<int>();
			LoadDifficulty.difficultyDisplayOffsets = new List<float>();
			if (difficultyScript != null) {
				LoadDifficulty.difficultySelections = new List<int>(difficultyScript.difficultySelections);
				LoadDifficulty.difficultyDisplays = new List<int>(difficultyScript.difficultyDisplays);
				LoadDifficulty.difficultyDisplayOffsets = new List<float>(difficultyScript.difficultyDisplayOffsets);

			}
			songInfo.diffSelections = new List<int>(LoadDifficulty.difficultySelections);
			songInfo.diffDisplays = new List<int>(LoadDifficulty.difficultyDisplays);
			songInfo.diffDisplayOffsets = new List<float>(LoadDifficulty.difficultyDisplayOffsets);
		}
	
		int bonusFake = 0;
		// Fills the wheel slots left over after every loaded song has a place, for example when
		// the saved order names fewer songs than were loaded. Each leftover slot gets ID -1 and
		// its CD is pushed far along x, by the CD count times 100 units, so it sits well outside
		// the visible range.
		while (originalSongTransforms.Count - songInfoSortingList.Count - bonusFake > 0){
			Vector3 cdPosition = CDaxis.transform.position + CDposition;
			int i = songInfoSortingList.Count + bonusFake;
			Song songScript = (Song)originalSongTransforms[i].GetComponent(typeof(Song));

			originalCdTransforms[i].position = cdPosition + new Vector3(originalCdTransforms.Count * 100, 0, 0);
			SongInfo songInfo = songScript.songInfo;
			songInfo.ID = -1;
			LoadDifficulty difficultyScript =  songScript.songObject.GetComponentInChildren<LoadDifficulty>();
			LoadDifficulty.difficultySelections = new List<int>();
			LoadDifficulty.difficultyDisplays = new List<int>();
			LoadDifficulty.difficultyDisplayOffsets = new List<float>();
			if (difficultyScript != null) {
				LoadDifficulty.difficultySelections = new List<int>(difficultyScript.difficultySelections);
				LoadDifficulty.difficultyDisplays = new List<int>(difficultyScript.difficultyDisplays);
				LoadDifficulty.difficultyDisplayOffsets = new List<float>(difficultyScript.difficultyDisplayOffsets);

			}
			songInfo.diffSelections = new List<int>(LoadDifficulty.difficultySelections);
			songInfo.diffDisplays = new List<int>(LoadDifficulty.difficultyDisplays);
			songInfo.diffDisplayOffsets = new List<float>(LoadDifficulty.difficultyDisplayOffsets);

			sample.GetComponent<AudioSource>().volume = 0;

			init = true;
			SongInfo.InitializeNewSongForWheel();
			bonusFake++;
		}


		localSelectedID = preselectDefault();
		// Keeps the preselected index inside the slot range and falls back to the first slot
		// otherwise.
		if (localSelectedID >= originalSongTransforms.Count)
			localSelectedID = 0;
		selectedID = localSelectedID;

		SongSelectGUI.instance.ShowSongInfo(HelperMethods.Decrypt(selectedID));


		float showScroll = 0.5f;

		if (attractCarouselNudge) {
			// The nudge is a left shift of showCDRange.x * 11.8 / 48, about 0.246 of the range,
			// played over showScroll seconds. The coroutine waits out that same time before it
			// ends.
			CarouselLocation.instance.localPositionTimed(CarouselLocation.defaultLocalPosition + new Vector3(-showCDRange.x * 11.8f / 48f, 0, 0), showScroll);
		}

		yield return new WaitForSeconds(showScroll);
	}
}

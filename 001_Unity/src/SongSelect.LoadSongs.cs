/*
 * Rebuilds the song-selection wheel as a coroutine. It waits for the asset loader's instructions
 * and bundle list, then spawns a song item and a CD object for each song file name and waits until
 * that song's details report preloaded. Selectable songs get their display text, reset high
 * scores, saved local scores and possibly the last played score inserted. Other songs are
 * destroyed and their ID is reused. When there are fewer than 30 selectable songs, copies pad the
 * wheel, which is then ordered and has its assets loaded in a ring that starts just before the
 * selected song.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class SongSelect : MonoBehaviour {

	public IEnumerator LoadSongs(){

		if(GlobalVars.instance!=null)GlobalVars.instance.ClearUnlocks();
		numSongsLoaded = 0;
		totalSongsToLoad = 0;

		// The display starts at zero songs loaded out of GetSongsNeededToLoad, before any file
		// name is read.
		GlobalVars.instance.SetSongProgressDisplay(numSongsLoaded, GetSongsNeededToLoad());

		//Load in instructions text file
		yield return StartCoroutine(AssetLoader.instance.WaitForSongInstructionsToLoad());
		// Both loads are awaited so that GetSongFileNames below sees the finished list.
		yield return StartCoroutine(AssetLoader.instance.GetOfflineBundleList());
		
		//Get list of song file names
		string[] songFileNames = AssetLoader.instance.GetSongFileNames();
		
		//Check if any songs exist
		if( songFileNames!=null && songFileNames.Length>0){
			// Counts every file name, including those later found unselectable or empty.
			totalSongsToLoad = songFileNames.Length;
			// id is the next ID to hand out. It is stepped back when a song is destroyed, so kept
			// items keep IDs that run without gaps from 0.
			var id = 0;
			// True only when no saved selection exists. The first selectable song then triggers
			// SelectFreeSong once.
			var lastSelectedSong = false;

			if(SaveData.HasKey("lastSelectedSongName")) SongOptions.instance.lastSelectedSongName = SaveData.GetString("lastSelectedSongName");
			else lastSelectedSong = true;

			selectedID = 0;

			//Create containers for songs & CDs
			if (songsContainer != null) Destroy(songsContainer);
			// The old containers are destroyed and recreated so a reload does not stack new items
			// on top of old ones.
			songsContainer = new GameObject("Songs");
			
			if (CDsContainer != null) Destroy(CDsContainer);
			CDsContainer = new GameObject("CDs");

			// Song views must be ready before the loop, while ClearUnlockItems just below runs
			// alongside the loop.
			yield return StartCoroutine(SongSelectGUI.instance.InitializeSongViews());

			var cdLoadCount = 0;

			StartCoroutine(SongSelectGUI.instance.ClearUnlockItems());

			var freeTitles = 0;

			//Loop through song file names
			for (var i=0; i<songFileNames.Length; i++){

				// An empty name ends the whole loop, so the last-index fallback at the bottom of
				// the loop does not run.
				if(string.IsNullOrEmpty(songFileNames[i])) break;

				bannerSpace = -GlobalVars.instance.dimensionsBanner.y/100*difficultyItem.transform.localScale.y - bannerOffset.y;

				//Create a song selection item
				var song = Instantiate(songItem, songPosition, Quaternion.identity) as GameObject;
				var CD = Instantiate(this.CD, CDaxis.position+CDposition, Quaternion.identity) as GameObject;

				song.transform.parent = songsContainer.transform;
				CD.transform.parent = CDsContainer.transform;

				// The ID is assigned before details load, and the checks against selectedID below
				// compare against it.
				var songItemScript = song.GetComponent(typeof(SongItem)) as SongItem;
				songItemScript.ID = id;
				id++;

				//Grab a bunch of info
				var info = song.GetComponent(typeof(SongInfo)) as SongInfo;
				// The builder is cleared and refilled rather than replaced, so any text carried
				// over from the prefab is dropped.
				info.songFile.Length = 0;
				info.songFile.Append(songFileNames[i]);
				var item = song.GetComponent(typeof(SongItem)) as SongItem;

				//Load song details
				StartCoroutine(translate.LoadSong(songFileNames[i], song.transform, true, true));

				//Wait until details are loaded
				while(!info.preloaded){
					//Wait
					yield return null;
				}

				// selectable is decided by translate.LoadSong, which the wait loop above has let
				// finish.
				if(info.selectable){

					//Kick off songAssets
					StartCoroutine(LoadInDefaultAssets(info, item, CD.transform));
					
					//Set CD name (final naming)
					CD.gameObject.name = "CD: "+info.GetUniqueName();

					var textTitle = info.title.ToString();
					// Supertitle and subtitle are joined only when longer than one character, for
					// example "The" + "Song" + "Live" gives "The Song Live".
					if(!StringBuilderExtensionMethods.StringBuilderExtensionMethods.IsEmpty(info.supertitle) && info.supertitle.Length>1) textTitle = info.supertitle.ToString()+" "+textTitle;
					if(!StringBuilderExtensionMethods.StringBuilderExtensionMethods.IsEmpty(info.subtitle) && info.subtitle.Length>1) textTitle += " "+info.subtitle.ToString();
					// The first song with a given short title fixes the display title and region,
					// and later duplicates leave both as they are.
					if(!GlobalVars.availableSongs.ContainsKey(info.shortTitle.ToString())){
						GlobalVars.availableSongs.Add(info.shortTitle.ToString(), textTitle);
						if(!GlobalVars.songRegions.ContainsKey(info.shortTitle.ToString())) GlobalVars.songRegions.Add(info.shortTitle.ToString(), info.region);
					}

					item.title.text = "\""+info.shortTitle.ToString()+"\"";
					
					var textArtist = info.artist.ToString();
					// The artist is wrapped in an mspace rich-text tag so it is drawn at the
					// item's monoSpacing width.
					item.artist.text = "<mspace="+item.monoSpacing+">"+textArtist+"</mspace>";

					song.gameObject.name  = "Song item: "+info.title.ToString();
					
					//Reset highscores
					info.highScoreName = new string[GlobalVars.highScoreCount];
					info.highScore = new float[GlobalVars.highScoreCount];
					info.highScorePercent = new float[GlobalVars.highScoreCount];
					info.highProScore = new bool[GlobalVars.highScoreCount];
					// Every slot is filled with defaults first, so slots that saved data leaves
					// out still hold valid values.
					for(var j=0; j<GlobalVars.highScoreCount; j++){
						info.highScoreName[j] = GlobalVars.defaultHighScoreName;
						info.highScore[j] = 0;
						info.highScorePercent[j] = 0;
						info.highProScore[j] = false;
					}
					
					//Load local high scores
					foreach(string lhss in localHighscores.Keys){
						if(string.Equals(lhss, info.shortTitle.ToString()) ){
							string[] localAry = localHighscores[lhss];

							for(var si=0; si<localAry.Length; si++){
								// Each saved entry splits into name, score, percent and pro flag.
								// Fields that are absent keep their defaults.
								var loadScoreAry = Helpers.SplitString(GlobalVars.instance.textStringSeparator, localAry[si]);
								if(loadScoreAry==null) break;
								// Saved entries beyond highScoreCount are ignored.
								if(info.highScore.Length <= si) break;
								if(loadScoreAry.Length>0) info.highScoreName[si] = loadScoreAry[0];
								if(loadScoreAry.Length>1) info.highScore[si] = Helpers.Str2Float(loadScoreAry[1]);
								if(loadScoreAry.Length>2) info.highScorePercent[si] = Helpers.Str2Float(loadScoreAry[2]);
								if(loadScoreAry.Length>3) info.highProScore[si] = Helpers.Str2Bool(loadScoreAry[3]);
							}
							// Removal is followed at once by break, because enumerating the
							// dictionary again after changing it would throw.
							localHighscores.Remove(lhss);
							break;
						}
					}

					//Position this highscore
					if(!newHighScore && SongOptions.instance.lastScore>0 && string.Equals(SongOptions.instance.lastSong, info.shortTitle.ToString())){

						// pos holds the insert index plus one, so 0 means no insert. For example,
						// with scores [900,500,300] and lastScore 600, pos becomes 2, 500 shifts
						// to slot 2, 300 drops off, and 600 goes into slot 1. If the same name
						// already holds a score at least as high, pos resets to 0 and nothing
						// changes. If that name holds a lower score, the slots from there on whose
						// scores are at or under lastScore are pulled up one slot to remove the
						// old entry.
						var pos = 0;
						var existFound = false;
						var existFoundPos = 0;
						for(var j=0; j<info.highScore.Length; j++){
							if(!existFound && string.Equals(info.highScoreName[j], SongOptions.instance.lastName)){
								existFound = true;
								existFoundPos = j;
								if(info.highScore[existFoundPos] >= SongOptions.instance.lastScore){
									pos = 0;
									break;
								}
							}
							if(info.highScore[j] <= SongOptions.instance.lastScore){
								if(pos==0) pos = j+1;

								//Move highscore up
								if(existFound){
									if(j<info.highScore.Length-1){
										info.highScoreName[j] = info.highScoreName[j+1];
										info.highScore[j] = info.highScore[j+1];
										info.highScorePercent[j] = info.highScorePercent[j+1];
										info.highProScore[j] = info.highProScore[j+1];
									}
								}
							}
						}

						//Move highscores down
						if(pos > 0){
							for(var j=info.highScore.Length-1; j>=0; j--){
								if(j>=pos && j>=1){
									info.highScoreName[j] = info.highScoreName[j-1];
									info.highScore[j] = info.highScore[j-1];
									info.highScorePercent[j] = info.highScorePercent[j-1];
									info.highProScore[j] = info.highProScore[j-1];
								}
								if(j==pos-1){
									info.highScoreName[j] = SongOptions.instance.lastName;
									info.highScore[j] = SongOptions.instance.lastScore;
									// lastPercent is stored multiplied by 100, on the same scale
									// as the loaded percentages.
									info.highScorePercent[j] = SongOptions.instance.lastPercent*100;
									info.highProScore[j] = SongOptions.instance.lastPro;
								}
							}
						}

						// While this flag stays set, later runs skip the insertion, so one result
						// is not ranked twice.
						newHighScore = true;
					}


					// Load in new assets
					cdLoadCount++;
					// Only the first selectable file builds its song view here. Later views come
					// from the repeated copies below.
					if(cdLoadCount==1) yield return StartCoroutine(SongSelectGUI.instance.MakeSongView(song.transform));

					// Both pairs of lists receive the same transforms here. Later code indexes CDs
					// and songs in parallel, so each add must stay paired.
					originalSongTransforms.Add(song.transform);
					originalCdTransforms.Add(CD.transform);

					// Add song transform
					songTransforms.Add(song.transform);
					cdTransforms.Add(CD.transform);

					// The selection is matched by unique name rather than by the saved ID, because
					// IDs change as songs are skipped.
					if(SongOptions.instance.lastSelectedSongName==info.GetUniqueName()) selectedID = item.ID;

					//Check for free songs
					if(SongInfo.freeSongList != null) for(var iX = 0; iX < SongInfo.freeSongList.Length; iX++) if(HelperMethods.Decrypt(SongInfo.freeSongList[iX])==info.GetUniqueName()) freeTitles++;
					// Runs only once per load, on the first selectable song when no saved
					// selection existed.
					if(SongInfo.freeSongList != null && lastSelectedSong){
						lastSelectedSong = false;
						SelectFreeSong(true);
					}

					//Check if this song ID is selected
					if(item.ID == HelperMethods.Decrypt(selectedID)) StartCoroutine(LoadSelectedSongInfo(HelperMethods.Decrypt(selectedID), info));

					//Check if this song is an unlockable
					if(info.IsAnUnlockable()) StartCoroutine(SongSelectGUI.instance.AddUnlockItem(info));


				}else{
					Destroy(song.gameObject);
					Destroy(CD.gameObject);
					id--;
				}

				// On the last file name, if the selection does not point at a kept song, a random
				// kept song is chosen, its details are loaded and its name is saved.
				if(i==songFileNames.Length-1 && HelperMethods.Decrypt(selectedID) >= id && songTransforms.Count > 0){
					selectedID = UnityEngine.Random.Range(0, songTransforms.Count-1);
					StartCoroutine(LoadSelectedSongInfo(HelperMethods.Decrypt(selectedID), (songTransforms[HelperMethods.Decrypt(selectedID)].GetComponent(typeof(SongInfo)) as SongInfo)));

					SongOptions.instance.lastSelectedSongName = (songTransforms[HelperMethods.Decrypt(selectedID)].GetComponent(typeof(SongInfo)) as SongInfo).GetUniqueName();
					SaveData.SetString("lastSelectedSongName", SongOptions.instance.lastSelectedSongName);
				}
			}

			//Trim popular songs we are unlocked for
			translate.TrimPopularSongs();


			//Update popularity
			for(var k=0; k<songTransforms.Count; k++) songTransforms[k].GetComponent<SongInfo>().popularity = translate.GetPopularity(songTransforms[k].GetComponent<SongInfo>().shortTitle.ToString());

			//Check unlock color
			if(GlobalVars.instance != null) StartCoroutine(GlobalVars.instance.SetUnlockBanner(GlobalVars.playerLevel));

			//Load in other assets
			var fastLoadAmount = cdLoadCount > 0 ? Mathf.FloorToInt(30/cdLoadCount) : 0;
			// fastLoadAmount uses integer division. For example, 7 songs gives 30/7 = 4, which
			// makes 3 extra rounds and 28 items in total. With 0 songs no rounds run.
			if(cdLoadCount < 30){
				for(var j=1; j<fastLoadAmount; j++){

					for(var k=0; k<cdLoadCount; k++){
						// Copies are taken from the first cdLoadCount entries of songTransforms.
						if(songTransforms[k]!=null){
							var songClone = songTransforms[k];
							var cdClone = cdTransforms[k];
							var infoClone = songClone.GetComponent(typeof(SongInfo)) as SongInfo;
							var itemClone = songClone.GetComponent(typeof(SongItem)) as SongItem;

							//Create a song selection item
							var song = (Instantiate(songClone.gameObject, songPosition, Quaternion.identity) as GameObject).transform;
							var CD = (Instantiate(cdClone.gameObject, CDaxis.position+CDposition, Quaternion.identity) as GameObject).transform;

							song.parent = songsContainer.transform;
							CD.transform.parent = CDsContainer.transform;
							
							var songItemScript = song.GetComponent(typeof(SongItem)) as SongItem;
							songItemScript.ID = id;
							id++;
							
							//Grab a bunch of info
							var info = song.GetComponent(typeof(SongInfo)) as SongInfo;
							info.songFile.Length = 0;
							info.songFile.Append(infoClone.songFile.ToString());
							var item = song.GetComponent(typeof(SongItem)) as SongItem;

							//Coppy all textstrings, etc
							infoClone.CopyInfoTo(info);
							
							StartCoroutine(LoadInDefaultAssets(info, item, CD.transform));

							// Each copy awaits its own song view, whereas in the first loop only
							// the first selectable song did.
							yield return StartCoroutine(SongSelectGUI.instance.MakeSongView(song.transform));

							// Add song transform
							originalSongTransforms.Add(song.transform);
							originalCdTransforms.Add(CD.transform);

							songTransforms.Add(song.transform);
							cdTransforms.Add(CD.transform);

						}
					}
				}
			}

			// The container names show the final item counts.
			songsContainer.name = "Songs ("+songTransforms.Count+")";
			CDsContainer.name = "CDs ("+cdTransforms.Count+")";

			// For example, 28 songs clamps wheelTopItem to no lower than -14.
			wheelTopItem = Mathf.Max(wheelTopItem, -Mathf.FloorToInt(songTransforms.Count/2));
			viewableBanners.x = Mathf.Max(viewableBanners.x, -Mathf.FloorToInt(songTransforms.Count/2));
			viewableBanners.y += 3;

			// The player's sort type is applied before assets load, so the loading ring below
			// follows the final order.
			currentSongOrder = GlobalVars.instance.playerSortType;
			OrderSongWheel(false, false);

			//Make songs appear
			var startOnSong = HelperMethods.Decrypt(selectedID) - Mathf.Min(originalSongTransforms.Count, 7);
			// For example, with 20 songs and selection 2, loading starts at 2-7 = -5, which wraps
			// to 15. It then runs 15 through 19, then 0 onward.
			if(startOnSong<0)startOnSong+= originalSongTransforms.Count;

			for(var i=0; i<originalSongTransforms.Count; i++){
				var tm = startOnSong+i;
				if(tm>=originalSongTransforms.Count) tm-=originalSongTransforms.Count;
				// Loads are awaited one at a time, so the songs near the selection appear first.
				yield return StartCoroutine(LoadInAssets(originalSongTransforms[tm].GetComponent<SongInfo>(), originalSongTransforms[tm].GetComponent<SongItem>(), originalCdTransforms[tm]));
			}

			// Set only after every asset load above has finished.
			allSongsLoaded = true;

			//Unload song instruction for space in android
			AssetLoader.instance.UnloadAllSongInstructions(true);

			// On an idle machine both attract timers are set ten short of their limits.
			if(GlobalVars.machineInactive){
				attractTimeElapsed = GlobalVars.instance.attractWaitBetweenSamples - 10;
				GlobalVars.attractWaitElapsed = GlobalVars.attractWaitPreview - 10;
			}

		}
	}
}

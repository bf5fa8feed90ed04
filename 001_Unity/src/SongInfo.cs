/*
 * Holds the metadata, media references, price and unlock rules for one song as a Unity component,
 * and answers whether the player may play it or must pay for it. Text lives in reusable
 * StringBuilders that Reset empties and CopyInfoTo copies by content into another instance.
 * Textures, clips, the bpm table and the effect list are shared by reference. Ownership, unlock
 * and price checks all key on GetUniqueName, which is matched against IAP product names and the
 * static free-song list. The two static coroutines fill that free list and set the new-track flags
 * and upcoming-song banners used elsewhere.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using StringBuilderExtensionMethods;




[System.Serializable]
public class SongInfo : MonoBehaviour
{
    /// <summary>
    /// Each text field is a StringBuilder that is refilled in place. The constructor number is only
    /// a starting capacity, not a length limit, so longer text simply grows the buffer.
    /// </summary>
    public StringBuilder  songFile        = new StringBuilder( 20 );

    public StringBuilder  title           = new StringBuilder( 20 );
    public StringBuilder  shortTitle      = new StringBuilder( 20 );
    public StringBuilder  supertitle      = new StringBuilder( 15 );
    public StringBuilder  subtitle        = new StringBuilder( 15 );
    public StringBuilder  artist          = new StringBuilder( 15 );
    public StringBuilder  credit          = new StringBuilder( 15 );  
    public StringBuilder  extraCredit     = new StringBuilder( 15 );
    public StringBuilder  copyright       = new StringBuilder( 15 );
    public StringBuilder  lyrics          = new StringBuilder( 40 ); 
    public StringBuilder  composers       = new StringBuilder( 40 );
    public StringBuilder  genre           = new StringBuilder( 10 );
    public StringBuilder  superGenre      = new StringBuilder( 10 );
    public StringBuilder  theme           = new StringBuilder( 10 );

    public bool           newTrack        = false;

    public Texture2D      banner;
    public Texture2D      CDTitle;
    public Texture2D      label;    
    /// <summary>
    /// Price in credits, kept obscured. GetCreditsRequired returns this value unless the song is
    /// owned as a SONG product or is on the free list.
    /// </summary>
    public ObscuredInt    credits         = 1;
    public ObscuredBool   requiresGold    = false;

    public AudioClip      music;
    public StringBuilder  musicFileName   = new StringBuilder( 15 );
    public float          musicOffset     = 0.0f;
    public float          musicLength     = 0.0f;

    public AudioClip      sample;
    public StringBuilder  sampleFileName  = new StringBuilder( 15 );
    public float          sampleStart     = 0.0f;
    public float          sampleLength    = 0.0f;
     
    public StringBuilder  bannerFileName  = new StringBuilder( 15 );
    public StringBuilder  cdFileName      = new StringBuilder( 15 );
    
    public Region         region;

    public bool           selected        = false;
    public bool           selectable      = false;

    public float          bpm             = 0.0f;
    public float[,]       bpms;
    public float          avgbpm          = 0.0f;

    public float          videoOffset     = 0.0f;

    /// <summary>
    /// Seeds bio when the component is constructed. Reset clears bio to empty rather than restoring
    /// this text.
    /// </summary>
    [System.NonSerialized]
    public static string  DEFAULT_BIO_TEXT = "No information for this track.";
    public StringBuilder  bio             = new StringBuilder( DEFAULT_BIO_TEXT, 400 );

    public string[]       highScoreName   = new string[0];
    public float[]        highScore       = new float[0];
    public float[]        highScorePercent = new float[0];
    public bool[]         highProScore    = new bool[0];

    public double         beatsElapsed    = 0;
    public bool           restartMovie    = false;
    /// <summary>
    /// Sorted by its float key. CopyInfoTo hands this same list object to the copy, so edits made
    /// through either instance show in both.
    /// </summary>
    public SortedList<float, string> effectList = new SortedList<float, string>( );
    public List<string>   categories      = new List<string>( );

    //Instance Only
    public bool           loaded          = false;
    public bool           preloaded       = false;    
    /// <summary>
    /// Shared by every SongInfo and null until InitializeFreeSongList has run. IsFree and
    /// GetCreditsRequired treat anything other than a three-entry array as "no free songs".
    /// </summary>
    [System.NonSerialized]
    public static ObscuredString[]  freeSongList = null;
    

    //Difficulty                                     
    public bool           manualDifficulty= false; //Does this song have unique difficulty selections
    public int            popularity      = -1;
    public List<int>      diffSelections  = new List<int>( );
    public List<int>      diffDisplays    = new List<int>( );

    //Music Links
    public StringBuilder  itunes           = new StringBuilder(0);
    public StringBuilder  applemusic       = new StringBuilder(0);
    public StringBuilder  amazon           = new StringBuilder(0);
    public StringBuilder  spotify          = new StringBuilder(0);
    public StringBuilder  beatport         = new StringBuilder(0);
    public StringBuilder  bandcamp         = new StringBuilder(0);
    public StringBuilder  googleplaymusic  = new StringBuilder(0);

    //Unlock
    public List<int>      unlockConditions = new List<int>( );
    /// <summary>
    /// unlockConditions holds indexes into GlobalVars.instance.scoreUnlockConditions. A non-empty
    /// list alone makes IsAnUnlockable return true.
    /// </summary>
    public List<int>      unlockGoals      = new List<int>( );
    /// <summary>
    /// IsAnUnlockable only counts this lock when its level is above 0. IsUnlocked treats a null
    /// lock as no level lock.
    /// </summary>
    public LevelUnlockCondition levelLock  = null;

    /// <summary>
    /// Private scratch buffer for GetLongTitle. Every call clears it and returns a new string, so
    /// callers never hold the buffer itself.
    /// </summary>
    private StringBuilder longTitle        = new StringBuilder( 30 );




    /// <summary>
    /// Written on every return path of GetCreditsRequired.
    /// </summary>
    public int            cachedCredits    = -1;
    public virtual void Reset( )
    {
        songFile.Clear( );

        title.Clear( );
        shortTitle.Clear( );
        supertitle.Clear( );
        subtitle.Clear( );
        artist.Clear( );
        credit.Clear( );
        genre.Clear( );
        superGenre.Clear( );
        theme.Clear( );

        banner   = null;
        CDTitle  = null;
        music    = null;

        musicFileName.Clear( );
        musicOffset = 0;
        sample    = null;
        sampleFileName.Clear( );
        sampleStart = 0;
        sampleLength = 0;

        selected = false;
        selectable = false;

        bpm = 0; 
        avgbpm = 0;
        videoOffset = 0;

        bio.Clear( );

        beatsElapsed = 0;
        restartMovie = false;

        itunes.Clear( );
        bandcamp.Clear( );
        spotify.Clear( );
        amazon.Clear( );
        applemusic.Clear( );
        beatport.Clear( );
        googleplaymusic.Clear( );

        manualDifficulty = false;
        popularity       = -1;

        categories.Clear( );
        diffSelections.Clear( );
        diffDisplays.Clear( );
    }




    /// <summary>
    /// Compares each decrypted, lowercased free-list entry with GetUniqueName, which is already
    /// lowercase. For example, shortTitle "Abc" gives "abc", which matches an entry stored as
    /// "ABC".
    /// </summary>
    public virtual bool IsFree( )
    {
        // A song with neither a short title nor a title is never free.
        if ( string.IsNullOrEmpty( GetUniqueName() )) return false;
        if ( freeSongList == null || freeSongList.Length != 3 ) return false;

        for ( int i = 0; i < freeSongList.Length; i++ )
        {
            if ( freeSongList[i].Decrypt().ToLower() == GetUniqueName() ) return true;
        }

        return false;
    }




    /// <summary>
    /// A song counts as unlockable if it has a level lock above level 0 or at least one score
    /// unlock condition. A levelLock whose level is 0 or below adds nothing.
    /// </summary>
    public virtual bool IsAnUnlockable( )
    {
        bool result = false;

        if ( levelLock != null ) result = (levelLock.level > 0);

        if ( !result )
        {
            result = ( unlockConditions.Count > 0 );
        }

        return result;
    }




    /// <summary>
    /// Free songs and songs without any lock are selectable outright; otherwise the result comes
    /// from IsUnlocked. IsUnlocked is evaluated on every call, even when IsFree or the missing lock
    /// already decides the result.
    /// </summary>
    public virtual bool IsSelectable( int userLevel )
    {
        bool unlockable = IsAnUnlockable( );
        bool unlocked   = IsUnlocked( userLevel );

        return ( IsFree() || !unlockable || unlocked ); 
    }




    /// <summary>
    /// Returns true as soon as the IAP controller has an owned product of type SONG_UNLOCK whose
    /// name equals this song's unique name.
    /// </summary>
    public virtual bool BoughtUnlock( )
    {
        // The dictionary keys are copied into a list so the products can be walked by index.
        List<int> currentProducts = new List<int>( IAPController.instance.products.Keys );

        for ( int i = 0; i < currentProducts.Count; i++ )
        {
            if ( IAPController.instance.products[currentProducts[i]].type == "SONG_UNLOCK" )
            if ( IAPController.instance.products[currentProducts[i]].GetOwned( ) )
            if ( IAPController.instance.products[currentProducts[i]].name == GetUniqueName( ) )
            {
                return true;
            }
        }

        return false;
    }




    /// <summary>
    /// True only when the song was bought as a SONG product; SONG_UNLOCK and SONG_PACK products do
    /// not count here. Until productsPulled is set, ownership reads as false.
    /// </summary>
    public virtual bool OwnedSong( )
    {
        if ( string.IsNullOrEmpty( GetUniqueName( ) )) return false;
        if ( !IAPController.instance.productsPulled ) return false;

        List<int> currentProducts = new List<int>( IAPController.instance.products.Keys );

        for ( int i = 0; i < currentProducts.Count; i++ )
        {
            if ( IAPController.instance.products[currentProducts[i]].GetOwned( ) )
            if ( IAPController.instance.products[currentProducts[i]].name == GetUniqueName( ) &&
                 IAPController.instance.products[currentProducts[i]].type == "SONG" )
            {
                return true;
            }
        }

        return false;
    }




    /// <summary>
    /// Unlocked when the player has unlock-all, owns a SONG_UNLOCK product named after this song,
    /// or neither the level lock nor any score condition still holds. A null levelLock counts as
    /// not level-locked here.
    /// </summary>
    public virtual bool IsUnlocked( int userLevel )
    {
        // Locked only when a level lock exists and its IsMet fails for userLevel.
        bool levelLocked      = levelLock != null && !levelLock.IsMet( userLevel );
        // Starts true only if there are conditions. The loop ANDs each pass, so the value stays
        // true only while every listed index is in range and its condition is not met. For
        // example, with conditions [2,5] and condition 2 met, the first pass makes it false and
        // the song counts as condition-unlocked.
        bool conditionsLocked = (unlockConditions.Count > 0);

        for ( int i = 0; i < unlockConditions.Count; i++ )
        {
            conditionsLocked = conditionsLocked &&
                               unlockConditions != null &&
                               i < unlockConditions.Count &&
                               GlobalVars.instance.scoreUnlockConditions != null &&
                               unlockConditions[i] < GlobalVars.instance.scoreUnlockConditions.Count && 
                               GlobalVars.instance.scoreUnlockConditions[unlockConditions[i]].IsMet( ) == false;
        }

        // The unlock-all flag overrides every lock. The product scan runs only when the song would
        // otherwise stay locked.
        bool unlocked = GlobalVars.playerUnlockAll.Decrypt();
        if ( !unlocked && ( conditionsLocked || levelLocked ))
        {
            // An owned SONG_UNLOCK product named after this song unlocks it, the same test that
            // BoughtUnlock makes.
            List<int> currentProducts = new List<int>( IAPController.instance.products.Keys );

            for ( int i = 0; i < currentProducts.Count; i++ )
            {
                if ( IAPController.instance.products[currentProducts[i]].type == "SONG_UNLOCK" )
                if ( IAPController.instance.products[currentProducts[i]].GetOwned( ) )
                if ( IAPController.instance.products[currentProducts[i]].name == GetUniqueName( ) )
                {
                    unlocked = true;
                }
            }
        }

        // With no conditions and no level lock (levelLock null), levelLocked is false, so this
        // returns true. IsSelectable also covers that case through its !unlockable term.
        return ( unlocked ||
               ( !levelLocked && !conditionsLocked ));
    }




    /// <summary>
    /// Returns the last entry of diffDisplays, or 0 when the list is empty, so the list is expected
    /// in display order. For example, [1,4,7] gives 7.
    /// </summary>
    public virtual int GetMaxDifficulty( )
    {
        int maxDifficulty = 0;
        if ( diffDisplays.Count != 0 )
        {
            maxDifficulty = diffDisplays[diffDisplays.Count-1];
        }

        return maxDifficulty;
    }




    /// <summary>
    /// Joins supertitle, title and subtitle with single spaces. Supertitle and subtitle are
    /// included only when longer than one character. For example, supertitle "DJ", title "Song" and
    /// subtitle "X" give "DJ Song".
    /// </summary>
    public virtual string GetLongTitle( )
    {
        longTitle.Clear( );

        if ( supertitle.Length > 1 )
        {
            longTitle.Append( supertitle.ToString( ));
            longTitle.Append( " " );
        }
        
        longTitle.Append( title.ToString( ));

        if ( subtitle.Length > 1 )
        {
            longTitle.Append( " " );
            longTitle.Append( subtitle.ToString( ));
        }

        return longTitle.ToString( );
    }




    /// <summary>
    /// Setting Length to 0 empties the target first, so the copy replaces its text instead of
    /// appending to it. The two builders remain separate objects.
    /// </summary>
    private void CopyInfoFromTo( StringBuilder from, StringBuilder to )
    {
        to.Length = 0;
        to.Append( from.ToString( ));
    }




    /// <summary>
    /// Drops the references to the sample clip and the two textures when the component is
    /// destroyed. The music clip and label keep their references.
    /// </summary>
    public virtual void OnDestroy( )
    {
        sample   = null;
        banner   = null;
        CDTitle  = null;
    }




    /// <summary>
    /// Text is copied by content and lists element by element. Textures, clips, levelLock, bpms and
    /// effectList are shared by reference, so both instances point at the same objects. Region,
    /// popularity, musicLength, beatsElapsed, restartMovie and the high-score arrays are not
    /// copied.
    /// </summary>
    public virtual void CopyInfoTo( SongInfo other )
    {
        CopyInfoFromTo( songFile, other.songFile );
        CopyInfoFromTo( title, other.title );
        CopyInfoFromTo( shortTitle, other.shortTitle );
        CopyInfoFromTo( supertitle, other.supertitle );
        CopyInfoFromTo( subtitle, other.subtitle );
        CopyInfoFromTo( artist, other.artist );
        CopyInfoFromTo( credit, other.credit );
        CopyInfoFromTo( genre, other.genre );
        CopyInfoFromTo( superGenre, other.superGenre );
        CopyInfoFromTo( extraCredit, other.extraCredit );
        CopyInfoFromTo( copyright, other.copyright );
        CopyInfoFromTo( lyrics, other.lyrics );
        CopyInfoFromTo( composers, other.composers );
        CopyInfoFromTo( theme, other.theme );
        CopyInfoFromTo( bannerFileName, other.bannerFileName );
        CopyInfoFromTo( cdFileName, other.cdFileName );

        CopyInfoFromTo( itunes, other.itunes );
        CopyInfoFromTo( bandcamp, other.bandcamp );
        CopyInfoFromTo( spotify, other.spotify );
        CopyInfoFromTo( amazon, other.amazon );
        CopyInfoFromTo( applemusic, other.applemusic );
        CopyInfoFromTo( beatport, other.beatport );
        CopyInfoFromTo( googleplaymusic, other.googleplaymusic );
        other.newTrack = newTrack;

        other.banner        = banner;
        other.CDTitle       = CDTitle;
        other.label         = label;
        // The obscured credits and requiresGold values are assigned through their decrypted plain
        // values.
        other.credits       = credits.Decrypt();
        other.levelLock     = levelLock;
        other.requiresGold  = requiresGold.Decrypt();

        other.music         = music;
        CopyInfoFromTo( musicFileName, other.musicFileName );
        other.musicOffset   = musicOffset;
        other.sample        = sample;
        CopyInfoFromTo( sampleFileName, other.sampleFileName );
        other.sampleStart   = sampleStart;
        other.sampleLength  = sampleLength;
        other.selected      = selected;
        other.selectable    = selectable;
        other.bpm           = bpm;
        other.avgbpm        = avgbpm;
        other.bpms          = bpms;
        other.videoOffset   = videoOffset;
        CopyInfoFromTo( bio, other.bio );
        other.effectList    = effectList;
        other.loaded        = loaded;
        other.preloaded     = preloaded;
        other.manualDifficulty = manualDifficulty;

        // Resets other's cache so it recomputes its price from the copied info.
        other.cachedCredits = -1;

        // Clearing each target list first makes the copy replace its entries rather than add to
        // them.
        other.diffSelections.Clear( );
        for ( int i = 0; i < diffSelections.Count; i++ )
        {
            other.diffSelections.Add(diffSelections[i]);  
        }

        other.diffDisplays.Clear( );
        for ( int i = 0; i < diffDisplays.Count; i++ )
        {
            other.diffDisplays.Add(diffDisplays[i]);   
        }

        other.categories.Clear( );
        for ( int i = 0; i < categories.Count; i++ )
        {
            other.categories.Add( categories[i] );   
        }

        other.unlockConditions.Clear( );
        for ( int i = 0; i < unlockConditions.Count; i++ )
        {
            other.unlockConditions.Add( unlockConditions[i] );   
        }

        other.unlockGoals.Clear( );
        for ( int i = 0; i < unlockGoals.Count; i++ )
        {
            other.unlockGoals.Add( unlockGoals[i] );   
        }        
    }




    /// <summary>
    /// A coroutine that must be run before IsFree can report true; if a list already exists it ends
    /// at once. Online, it first loads the three saved entries and then queries the server. Only a
    /// reply that splits into exactly three parts replaces the saved entries. With offline bundles
    /// it uses three built-in names instead. Both paths end with lowercase entries and ask the song
    /// select screen, if one exists, to recheck its banners.
    /// </summary>
    public static IEnumerator InitializeFreeSongList( )
    {
        if ( freeSongList != null ) yield break;

        if ( !AssetBundleManager.instance.UsingOfflineBundles )
        {
            freeSongList = new ObscuredString[3];
            freeSongList[0] = SaveData.GetString("fsl_0").ToLower();
            freeSongList[1] = SaveData.GetString("fsl_1").ToLower();
            freeSongList[2] = SaveData.GetString("fsl_2").ToLower();

            WWW freeSongListRequest = new WWW( Communications.instance.freeSongsUrl.Decrypt( ));
            yield return freeSongListRequest;

            if ( !string.IsNullOrEmpty(freeSongListRequest.error) )
            {
                Debug.Log("free song list fetch error: " + freeSongListRequest.error );
            }
            else
            {
                // Empty pieces are kept (StringSplitOptions.None), so they count toward the
                // required total of three.
                string[] freeSongListResults = freeSongListRequest.text.Split(HelperConsts.BREAK, System.StringSplitOptions.None );
                if ( freeSongListResults.Length == 3 )
                {
                    freeSongList[0] = freeSongListResults[0].ToLower();
                    freeSongList[1] = freeSongListResults[1].ToLower();
                    freeSongList[2] = freeSongListResults[2].ToLower();
                }
            }

            freeSongListRequest.Dispose( );

            // This runs even after a failed request, in which case the previously saved entries
            // are simply saved again for the next start.
            SaveData.SetString("fsl_0", freeSongList[0].Decrypt().ToLower());
            SaveData.SetString("fsl_1", freeSongList[1].Decrypt().ToLower());
            SaveData.SetString("fsl_2", freeSongList[2].Decrypt().ToLower());
            SaveData.Save( );
        }
        else
        {
            freeSongList = new ObscuredString[3];
            freeSongList[0] = "gaslight";
            freeSongList[1] = "old skool (nitro)";
            freeSongList[2] = "redline";
        }
        
        // Normalises every entry to lowercase so the comparisons with GetUniqueName in IsFree and
        // GetCreditsRequired match regardless of the source's case.
        freeSongList[0] = freeSongList[0].Decrypt().ToLower();
        freeSongList[1] = freeSongList[1].Decrypt().ToLower();
        freeSongList[2] = freeSongList[2].Decrypt().ToLower();

        if ( SongSelect.instance != null ) SongSelect.instance.CheckAllBannersForFreeSongs();
    }



    /// <summary>
    /// A coroutine that fetches the new-song rows when online, otherwise reusing the cached
    /// "newSongs" file. It flags up to four matching selectable songs in SongSelect as new tracks.
    /// On the first run only, it fills GlobalVars.upcomingSongData and downloads or loads one
    /// banner per upcoming row.
    /// </summary>
    public static IEnumerator InitializeNewSongList() //New songs AND Coming Soons
    {
        // The request asks for upcoming and verbose rows, and adds the KSONGS parameter only when
        // GlobalVars.showKoreanSongs is set.
        string showKoreanSongs = (GlobalVars.showKoreanSongs ? "&KSONGS=yes" : "");
        string getNewSongsUrl = Communications.instance.getNewSongsUrl.Decrypt( )+"?UPCOMING=yes&VERBOSE=yes"+showKoreanSongs;
        // This is true only when GlobalVars held no upcoming data on entry, which keeps later
        // calls from adding the same rows again.
        bool initialPassForUpcoming = false;
        if ( GlobalVars.upcomingSongData == null || GlobalVars.upcomingSongData.Count == 0 )
            initialPassForUpcoming = true;

        string[]   newSongListLocal = FileHandler.ReadFile( "newSongs" );
        WWW        newSongListRequest = null;
        if ( GlobalVars.online )
        {
            newSongListRequest = new WWW( getNewSongsUrl );
            yield return newSongListRequest;
        }
        string[]   newSongListResults = newSongListLocal;
        
        // When offline or on a request error, the local file's rows stay in use. A successful
        // reply replaces them and overwrites the cache file.
        if ( newSongListRequest == null || !string.IsNullOrEmpty( newSongListRequest.error ) || !GlobalVars.online )
        {
            if ( GlobalVars.online ) Debug.LogError( "New song list fetch error: " + newSongListRequest.error );
        }
        else
        {
            newSongListResults = newSongListRequest.text.Split( HelperConsts.PHP_BREAK, System.StringSplitOptions.RemoveEmptyEntries );
            FileHandler.WriteFile( "newSongs", newSongListResults ); //Overwrite cached newSongs with new data
        }
        // A missing cache file while offline leaves an empty array, so the loops below simply do
        // nothing.
        if ( newSongListResults == null ) newSongListResults = new string[0];

        //0 Short Name | 1 BPM | 2 new song marker | 3 Playcount | 4 HighDifc | 5 HighBPM | 6 LowBPM | 7 Category More will be added | 8 Banner URL
        int numNewSongs = 4;

        // Each row is split on "**" into the fields listed above. numNewSongs caps the number of
        // songs flagged as new at four.
        List<string[]> newSongDataList = new List<string[]>();
        // Index of the last row read whose third field is "="; it stays 0 if no row has the
        // marker. Rows 0 through this index become upcoming data.
        int latestTrackIndex = new int();

        // Reads rows 0 to Length-2. The loop ends at the first empty row, or at the first row
        // reached after four songs were flagged; that row is still added to the data list first.
        for ( int i = 0; i < newSongListResults.Length-1; i++ )
        {
            string[] newSongData        = Helpers.SplitString( "**", newSongListResults[i] );
            string   newSongShortTitle  = ( newSongData.Length > 0 ? newSongData[0] : String.Empty );

            newSongDataList.Add( newSongData );
            if (( newSongData.Length > 2 ) && ( newSongData[2] == "=" ))
                latestTrackIndex = i;

            if ( numNewSongs > 0 && !string.IsNullOrEmpty( newSongListResults[i] ))
            {
                for ( int j = 0; j < SongSelect.instance.songTransforms.Count; j++ )
                {
                    SongInfo songComponent = (SongInfo)SongSelect.instance.songTransforms[j].GetComponent(typeof(SongInfo));
                    // Apostrophes are stripped from the local short title before an exact,
                    // case-sensitive comparison with the server's short name. For example, a local
                    // "Don't" matches a server "Dont".
                    string   charsToStrip  = "'";
                    StringBuilder trackNoSpecChars = new StringBuilder(songComponent.shortTitle.ToString( ));

                    for ( int k = 0; k < charsToStrip.Length; k++ )
                    {
                        trackNoSpecChars.Replace( charsToStrip[k].ToString(), String.Empty );
                    }

                    if (( trackNoSpecChars.ToString() == newSongShortTitle ) && songComponent.selectable)
                    {
                        SongItem thisSongItem   = (SongItem)SongSelect.instance.songTransforms[j].GetComponent(typeof(SongItem));
                        songComponent.newTrack  = true;
                        // Refreshes the item's tags for the player's current sort type so the new
                        // flag shows at once.
                        thisSongItem.SetTags( GlobalVars.instance.playerSortType );
                        numNewSongs--;
                        // Setting j to the count ends the inner scan after the first match. The
                        // break below also fires once the fourth song has been flagged.
                        j = SongSelect.instance.songTransforms.Count;

                        if ( numNewSongs <= 0 ) 
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                break;
            }
	    }




        //Coming Soon
        if ( newSongDataList == null || newSongDataList.Count == 0 )
            initialPassForUpcoming = false;

        // Runs only on that first pass, and only if at least one row was collected.
        if ( initialPassForUpcoming )
        {
            initialPassForUpcoming = false;
            if ( GlobalVars.upcomingSongData == null ) GlobalVars.upcomingSongData = new List<string[]>();
            // Adds rows from latestTrackIndex down to 0, reversing their order. For example,
            // latestTrackIndex 2 adds rows 2, 1 and 0.
            for ( int counter = 0; counter <= latestTrackIndex; counter++ )
            {
                GlobalVars.upcomingSongData.Add( newSongDataList[latestTrackIndex-counter] );
            }

            // Each banner first comes from the cached image "comingSoonBanner" plus its index.
            // When online, field 8 of the row is downloaded, and on success it replaces the banner
            // and is cached again. The coroutine waits for each download in turn.
            for ( int ban = 0; ban < GlobalVars.upcomingSongData.Count; ban++ )
            {
                WWW wwwBanner = null;
                GlobalVars.upcomingSongBanner.Add( new Texture2D( 512, 290 ));
                GlobalVars.upcomingSongBanner[ban] = FileHandler.ReadImage( "comingSoonBanner"+ban );

                if ( GlobalVars.online )
                {
                    wwwBanner = new WWW( GlobalVars.upcomingSongData[ban][8] );
                    yield return wwwBanner;
                }

                if ( wwwBanner == null || !string.IsNullOrEmpty( wwwBanner.error ) || !GlobalVars.online )
                {
                    if ( GlobalVars.online ) Debug.LogError( "New ComingSoon banner fetch error: " + wwwBanner.error );
                }
                else
                {
                    GlobalVars.upcomingSongBanner[ban] = new Texture2D( 512, 290 );
                    wwwBanner.LoadImageIntoTexture( GlobalVars.upcomingSongBanner[ban] );
                    FileHandler.WriteImage( "comingSoonBanner"+ban, wwwBanner.texture );
                }
            }
        }
        // The request is disposed only after the rows and banners are done, because this is the
        // last point that uses it.
        if ( newSongListRequest != null ) newSongListRequest.Dispose( );
    }




    /// <summary>
    /// Uses the short title when it is non-empty, otherwise the title, lowercased. Every product
    /// and free-list lookup uses this key, so changing it changes which purchases and free entries
    /// match the song.
    /// </summary>
    public virtual string GetUniqueName( )
    {
        string name = (!string.IsNullOrEmpty( shortTitle.ToString( )) ? shortTitle.ToString( ) : title.ToString( )).ToLower();

        return name;
    } 




    /// <summary>
    /// Returns the first id of the SONG product carrying this song's name, whether or not it is
    /// owned. It returns -1 when there is no name, when products are not pulled yet, or when
    /// nothing matches.
    /// </summary>
    public virtual int GetProductID( )
    {
        if ( string.IsNullOrEmpty( GetUniqueName( ))) return -1;
        if ( !IAPController.instance.productsPulled) return -1;
        
        List<int> currentProducts = new List<int>( IAPController.instance.products.Keys );

        for ( int i = 0; i < currentProducts.Count; i++ )
        {
            if ( IAPController.instance.products[currentProducts[i]].name == GetUniqueName() &&
                 IAPController.instance.products[currentProducts[i]].type == "SONG" )
            {
                return IAPController.instance.products[currentProducts[i]].ids[0];
            }
        }

        return -1;
    }




    /// <summary>
    /// Collects the names of SONG_PACK products whose id list contains this song's product id. This
    /// result depends on GetProductID, so it changes once products are pulled.
    /// </summary>
    public virtual List<string> GetSongPacks( )
    {
        int productID            = GetProductID( );
        List<string> songPacks   = new List<string>();

        if ( string.IsNullOrEmpty( GetUniqueName( ))) return songPacks;
        if ( !IAPController.instance.productsPulled ) return songPacks;
        List<int> currentProducts = new List<int>( IAPController.instance.products.Keys );

        for ( int i = 0; i < currentProducts.Count; i++ )
        {
            if ( IAPController.instance.products[currentProducts[i]].type == "SONG_PACK" )
            {
                for ( int j = 0; j < IAPController.instance.products[currentProducts[i]].ids.Length; j++ )
                {
                    if ( IAPController.instance.products[currentProducts[i]].ids[j] == productID )
                    {
                        songPacks.Add( IAPController.instance.products[currentProducts[i]].name );
                    }
                }
            }
        }

        return songPacks;
    }




    /// <summary>
    /// Returns 0 if an owned SONG product carries the name, 0 if the name is on the free list, and
    /// otherwise the credits field. Each path stores its result in cachedCredits. Without pulled
    /// product data the ownership test is skipped, and without a three-entry free list the free
    /// test is skipped. For example, credits 3 on a song that is neither owned nor free gives 3.
    /// </summary>
    public virtual int GetCreditsRequired( )
    {
        if ( !string.IsNullOrEmpty( GetUniqueName( )) &&
             IAPController.instance.productsPulled )
        {    
            List<int> currentProducts = new List<int>( IAPController.instance.products.Keys );

            for ( int i = 0; i < currentProducts.Count; i++ )
            {
                if ( IAPController.instance.products[currentProducts[i]].GetOwned() &&
                     IAPController.instance.products[currentProducts[i]].name == GetUniqueName() &&
                     IAPController.instance.products[currentProducts[i]].type == "SONG" )
                {
                    cachedCredits = 0;
                    return 0;
                }
            }
        }

        if ( string.IsNullOrEmpty( GetUniqueName( )) ||
             freeSongList == null || freeSongList.Length != 3 )
        {
            cachedCredits = credits.Decrypt();
            return credits.Decrypt();
        }


        for ( int i = 0; i < freeSongList.Length; i++ )
        {
            if ( freeSongList[i].Decrypt().ToLower() == GetUniqueName() )
            {
                cachedCredits = 0;
                return 0;
            }
        }

        cachedCredits = credits.Decrypt();
        return credits.Decrypt();
    }




    /// <summary>
    /// -1 marks "not computed yet". Ownership or free-list changes are not seen until cachedCredits
    /// is set back to -1. CopyInfoTo does that on the copy.
    /// </summary>
    public virtual int GetCreditsRequiredCached( )
    {
        if ( cachedCredits == -1 ) GetCreditsRequired();
        return cachedCredits;
    }
}

/*
 * Resolves song data held in asset bundles through the shared AssetBundleManager. Coroutines ask
 * the manager to download a bundle, and getters later load single text, audio or texture assets
 * from bundles it already holds, returning null or empty when a bundle or asset is absent.
 * Per-song bundle names are built from a prefix, the song name, the bundle extension and a mono or
 * stereo variant, so the load and get calls for a song must pass the same name and stereo flag. In
 * offline mode, a list in streaming assets supplies the song file names, saved key/value pairs and
 * the first three free songs. Awake publishes the single instance.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class AssetLoader : MonoBehaviour
{
    [NonSerialized]
    private static string SONG_INSTRUCTIONS_BUNDLE_NAME = "all_song_instructions.nfmbundle";

    [NonSerialized]
    private static string MISC_DATA_BUNDLE_NAME = "misc_data.nfmbundle";

    [NonSerialized]
    private static string BUNDLE_EXTENSION = ".nfmbundle";

    [NonSerialized]
    private static string MONO_VARIANT = ".mono";

    [NonSerialized]
    private static string STEREO_VARIANT = ".stereo";

    /// <summary>
    /// Per-song bundles come in two families: song-specific, which holds the music clip, and
    /// song-selection, which holds the banner, CD image and sample.
    /// </summary>
    [NonSerialized]
    private static string SONG_SPECIFIC_BUNDLE_PREFIX = "song_specific_data_";

    [NonSerialized]
    private static string SONG_SELECTION_BUNDLE_PREFIX = "song_selection_data_";

    [NonSerialized]
    private static string SONG_LIST_ASSET_NAME = "SongsInBundle.asset";

    [NonSerialized]
    private static string IMAGE_EXTENSION_REPLACE = ".png";

    [NonSerialized]
    private static string DEFAULT_CD_IMAGE_NAME = "default";

    [NonSerialized]
    private static string OLD_CD_IMAGE_HEADER_REPLACE = "./CDTITLES/";

    [NonSerialized]
    private static string MOBILE_CD_IMAGE_SUFFIX = "-lo";

    [NonSerialized]
    private static string AUDIO_EXTENSION_REPLACE = ".ogg";

    /// <summary>
    /// Set in Awake; callers reach the loader through this field.
    /// </summary>
    [NonSerialized]
    public static AssetLoader instance;

    /// <summary>
    /// Scratch builders shared by every name-building method and cleared by setting Length to zero,
    /// so each call must turn its name into a string before another call rebuilds it.
    /// </summary>
    private StringBuilder bundleNameHelper;

    private StringBuilder assetNameConversionHelper;

    /// <summary>
    /// Song file names filled by GetOfflineBundleList and returned by GetSongFileNames when bundles
    /// are not taken online.
    /// </summary>
    private List<string> offlineFiles;

    /// <summary>
    /// True while the offline list is being fetched; later callers of GetOfflineBundleList wait on
    /// it instead of fetching again.
    /// </summary>
    private bool pullingOfflineList;

    public AssetLoader()
    {
        bundleNameHelper = new StringBuilder(30);
        assetNameConversionHelper = new StringBuilder(20);
        offlineFiles = new List<string>();
    }

    public virtual void Awake()
    {
        instance = this;
    }

    public virtual string GetSongInstructions(string assetName)
    {
        if (AssetBundleManager.instance != null)
        {
            AssetBundle assetBundle = AssetBundleManager.instance.GetAssetBundle(SONG_INSTRUCTIONS_BUNDLE_NAME);
            if (assetBundle != null)
            {
                // A loaded bundle without the asset yields null, whereas a missing manager or
                // bundle yields an empty string.
                string text = null;
                if (assetBundle.Contains(assetName))
                {
                    TextAsset textAsset = assetBundle.LoadAsset(assetName) as TextAsset;
                    text = textAsset.text;
                    textAsset = null;
                }

                return text;
            }
        }

        return string.Empty;
    }

    public virtual void UnloadAllSongInstructions(bool unloadContents)
    {
        // Each unload call does nothing when no manager exists.
        if (AssetBundleManager.instance != null) AssetBundleManager.instance.UnloadAssetBundle(SONG_INSTRUCTIONS_BUNDLE_NAME, unloadContents);
    }

    public virtual void UnloadAllSongSelectionData(bool unloadContents)
    {
        if (AssetBundleManager.instance != null) AssetBundleManager.instance.UnloadAllSongSelectionBundles(unloadContents);
    }

    public virtual void UnloadAllSongSpecificData(bool unloadContents)
    {
        if (AssetBundleManager.instance != null) AssetBundleManager.instance.UnloadAllSongSpecificBundles(unloadContents);
    }

    public virtual void UnloadAllMiscData(bool unloadContents)
    {
        if (AssetBundleManager.instance != null) AssetBundleManager.instance.UnloadAssetBundle(MISC_DATA_BUNDLE_NAME, unloadContents);
    }

    /// <summary>
    /// Always true here, so GetCDImage always appends the mobile suffix.
    /// </summary>
    public static bool IsMobile()
    {
        return true;
    }

    public virtual IEnumerator WaitForSongInstructionsToLoad()
    {
        // Finishes when the manager's download coroutine finishes; after that, GetSongInstructions
        // and GetSongFileNames can read the bundle.
        yield return StartCoroutine_Auto(AssetBundleManager.instance.DownloadAssetBundle(SONG_INSTRUCTIONS_BUNDLE_NAME));
    }

    public virtual IEnumerator WaitForSongSpecificDataToLoad(string lowerCaseUniqueSongName, bool stereo)
    {
        // A null or empty name starts no download, and the coroutine ends at once.
        if (!string.IsNullOrEmpty(lowerCaseUniqueSongName))
        {
            bundleNameHelper.Length = 0;
            bundleNameHelper.Append(SONG_SPECIFIC_BUNDLE_PREFIX);
            bundleNameHelper.Append(lowerCaseUniqueSongName);
            bundleNameHelper.Append(BUNDLE_EXTENSION);
            // Example: song abc in stereo gives song_specific_data_abc.nfmbundle.stereo.
            bundleNameHelper.Append((!stereo) ? MONO_VARIANT : STEREO_VARIANT);
            yield return StartCoroutine_Auto(AssetBundleManager.instance.DownloadAssetBundle(bundleNameHelper.ToString()));
        }
    }

    public virtual IEnumerator WaitForSongSelectionDataToLoad(string lowerCaseUniqueSongName, bool stereo)
    {
        if (!string.IsNullOrEmpty(lowerCaseUniqueSongName))
        {
            bundleNameHelper.Length = 0;
            bundleNameHelper.Append(SONG_SELECTION_BUNDLE_PREFIX);
            bundleNameHelper.Append(lowerCaseUniqueSongName);
            bundleNameHelper.Append(BUNDLE_EXTENSION);
            bundleNameHelper.Append((!stereo) ? MONO_VARIANT : STEREO_VARIANT);
            // Same naming with the song_selection_data_ prefix; the banner, CD image and sample
            // getters read this bundle.
            yield return StartCoroutine_Auto(AssetBundleManager.instance.DownloadAssetBundle(bundleNameHelper.ToString()));
        }
    }

    public virtual IEnumerator WaitForMiscDataToLoad()
    {
        yield return StartCoroutine_Auto(AssetBundleManager.instance.DownloadAssetBundle(MISC_DATA_BUNDLE_NAME));
    }

    public virtual string[] GetSongFileNames()
    {
        string[] array = null;
        AssetBundle assetBundle = AssetBundleManager.instance.GetAssetBundle(SONG_INSTRUCTIONS_BUNDLE_NAME);
        if (assetBundle != null)
        {
            // Online with server bundles, the names come from the bundle's contents; otherwise
            // they come from the offline list, which GetOfflineBundleList must have filled first.
            if (!AssetBundleManager.instance.UsingOfflineBundles && GlobalVars.online)
                array = assetBundle.GetAllAssetNames();
            else
                array = offlineFiles.ToArray();
            // Asset names may carry a path, so only the file-name part is kept; in offline-bundle
            // mode the list entries stay as read.
            for (int i = 0; i < array.Length; i++)
                if (!AssetBundleManager.instance.UsingOfflineBundles)
                    array[i] = Path.GetFileName(array[i]);
        }
        // Null when the instructions bundle is not loaded.
        return array;
    }

    public virtual IEnumerator GetOfflineBundleList()
    {
        // Only the first caller with an empty list fetches. A caller arriving mid-fetch polls each
        // frame until the fetch ends, and one arriving after a filled list returns at once.
        if ((offlineFiles == null || offlineFiles.Count == 0) && !pullingOfflineList)
        {
            pullingOfflineList = true;
            string listPath = Application.streamingAssetsPath + "/offlinebundles.txt";
            WWW listRequest = new WWW(listPath);
            yield return listRequest;
            // The list is parsed only when the request succeeded and the game is offline or using
            // offline bundles; in every case the request is disposed and the flag reset below.
            if (string.IsNullOrEmpty(listRequest.error) && (!GlobalVars.online || AssetBundleManager.instance.UsingOfflineBundles))
            {
                // Recreated on every parse, so slots beyond the number of free songs found stay
                // null.
                SongInfo.freeSongList = new ObscuredString[3];
                string[] lines = listRequest.text.Split(HelperConsts.OFFLINE_BREAK, StringSplitOptions.RemoveEmptyEntries);
                int freeSongCount = 0;
                for (int i = 0; i < lines.Length; i++)
                {
                    // A bundle-name line is a key, and the line after it is its value, stored
                    // through SaveData.
                    if (lines[i].Contains(BUNDLE_EXTENSION))
                    {
                        SaveData.SetString(lines[i], lines[i + 1]);
                    }
                    else if (lines[i].Contains(".sm.txt") && !offlineFiles.Contains(lines[i]))
                    {
                        // The first three distinct .sm.txt lines become the free songs; for
                        // example abc.sm.txt becomes ABC once the prefix and extensions are
                        // removed and the text is upper-cased.
                        if (freeSongCount < 3)
                        {
                            SongInfo.freeSongList[freeSongCount] = (ObscuredString)lines[i].Replace(BUNDLE_EXTENSION, string.Empty).Replace(SONG_SELECTION_BUNDLE_PREFIX, string.Empty).Replace(".sm.txt", string.Empty)
                                .ToUpper();
                            freeSongCount++;
                        }

                        // The Contains check above skips repeats, so each song file is listed
                        // once.
                        offlineFiles.Add(lines[i]);
                    }
                }

                // Writes the key/value pairs set above in a single save.
                SaveData.Save();
            }

            // The request is released whether or not parsing happened, then the flag is cleared so
            // waiting callers move on.
            listRequest.Dispose();
            pullingOfflineList = false;
        }
        else
        {
            while (pullingOfflineList)
            {
                yield return null;
            }
        }
    }

    public virtual AudioClip GetSongSpecificMusic(string lowerCaseUniqueSongName, string assetName, bool stereo)
    {
        if (AssetBundleManager.instance != null)
        {
            bundleNameHelper.Length = 0;
            bundleNameHelper.Append(SONG_SPECIFIC_BUNDLE_PREFIX);
            bundleNameHelper.Append(lowerCaseUniqueSongName);
            bundleNameHelper.Append(BUNDLE_EXTENSION);
            bundleNameHelper.Append((!stereo) ? MONO_VARIANT : STEREO_VARIANT);
            AssetBundle assetBundle = AssetBundleManager.instance.GetAssetBundle(bundleNameHelper.ToString());
            if (assetBundle != null)
            {
                AudioClip audioClip = null;
                if (assetBundle.Contains(assetName))
                {
                    audioClip = (assetBundle.LoadAsset(assetName) as AudioClip);
                }

                // Null both when the bundle lacks the asset and, below, when the bundle is not
                // loaded.
                return audioClip;
            }
        }

        return null;
    }

    public virtual float GetSongSpecificDownloadProgress(string lowerCaseUniqueSongName, bool stereo)
    {
        float result = 0f;
        if (AssetBundleManager.instance != null)
        {
            bundleNameHelper.Length = 0;
            bundleNameHelper.Append(SONG_SPECIFIC_BUNDLE_PREFIX);
            bundleNameHelper.Append(lowerCaseUniqueSongName);
            bundleNameHelper.Append(BUNDLE_EXTENSION);
            bundleNameHelper.Append((!stereo) ? MONO_VARIANT : STEREO_VARIANT);
            // A download in progress with a live request reports its own progress; otherwise a
            // loaded bundle reports 1, and anything else, including an unknown song, reports 0.
            if (AssetBundleManager.instance.activeDownloads.ContainsKey(bundleNameHelper.ToString()) && !Boo.Lang.Runtime.RuntimeServices.EqualityOperator(AssetBundleManager.instance.activeDownloads[bundleNameHelper.ToString()], null))
            {
                result = AssetBundleManager.instance.activeDownloads[bundleNameHelper.ToString()].progress;
            }
            else if (AssetBundleManager.instance.GetAssetBundle(bundleNameHelper.ToString()) != null)
            {
                result = 1f;
            }
        }

        return result;
    }

    public virtual Texture2D GetBannerImage(string lowerCaseUniqueSongName, string assetName, bool stereo)
    {
        if (AssetBundleManager.instance != null)
        {
            assetNameConversionHelper.Length = 0;
            assetNameConversionHelper.Append(assetName);
            // Replace removes every .png occurrence, so banner.png is looked up as banner.
            assetNameConversionHelper.Replace(IMAGE_EXTENSION_REPLACE, string.Empty);
            assetName = assetNameConversionHelper.ToString();
            bundleNameHelper.Length = 0;
            bundleNameHelper.Append(SONG_SELECTION_BUNDLE_PREFIX);
            bundleNameHelper.Append(lowerCaseUniqueSongName);
            bundleNameHelper.Append(BUNDLE_EXTENSION);
            bundleNameHelper.Append((!stereo) ? MONO_VARIANT : STEREO_VARIANT);
            AssetBundle assetBundle = AssetBundleManager.instance.GetAssetBundle(bundleNameHelper.ToString());
            if (assetBundle != null)
            {
                Texture2D texture2D = null;
                if (assetBundle.Contains(assetName))
                {
                    texture2D = (assetBundle.LoadAsset(assetName) as Texture2D);
                }

                if (texture2D != null)
                {
                    return texture2D;
                }
            }
        }

        return null;
    }

    public virtual Texture2D GetCDImage(string lowerCaseUniqueSongName, string assetName, bool stereo)
    {
        if (AssetBundleManager.instance != null)
        {
            assetNameConversionHelper.Length = 0;
            // A null, empty or one-character name falls back to the default image.
            if (string.IsNullOrEmpty(assetName) || assetName.Length <= 1)
            {
                assetNameConversionHelper.Append(DEFAULT_CD_IMAGE_NAME);
            }
            else
            {
                assetNameConversionHelper.Append(assetName);
            }

            assetNameConversionHelper.Replace(IMAGE_EXTENSION_REPLACE, string.Empty);
            // Example: ./CDTITLES/abc.png becomes abc and then abc-lo once the mobile suffix is
            // added; a missing name becomes default-lo.
            assetNameConversionHelper.Replace(OLD_CD_IMAGE_HEADER_REPLACE, string.Empty);
            if (IsMobile())
            {
                assetNameConversionHelper.Append(MOBILE_CD_IMAGE_SUFFIX);
            }

            assetName = assetNameConversionHelper.ToString();
            bundleNameHelper.Length = 0;
            bundleNameHelper.Append(SONG_SELECTION_BUNDLE_PREFIX);
            bundleNameHelper.Append(lowerCaseUniqueSongName);
            bundleNameHelper.Append(BUNDLE_EXTENSION);
            bundleNameHelper.Append((!stereo) ? MONO_VARIANT : STEREO_VARIANT);
            AssetBundle assetBundle = AssetBundleManager.instance.GetAssetBundle(bundleNameHelper.ToString());
            if (assetBundle != null)
            {
                Texture2D texture2D = null;
                if (assetBundle.Contains(assetName))
                {
                    texture2D = (assetBundle.LoadAsset(assetName) as Texture2D);
                }

                if (texture2D != null)
                {
                    return texture2D;
                }
            }
        }

        return null;
    }

    public virtual AudioClip GetSample(string lowerCaseUniqueSongName, string assetName, bool stereo)
    {
        if (AssetBundleManager.instance != null)
        {
            assetNameConversionHelper.Length = 0;
            assetNameConversionHelper.Append(assetName);
            // Sample names drop .ogg, so preview.ogg is looked up as preview in the song-selection
            // bundle.
            assetNameConversionHelper.Replace(AUDIO_EXTENSION_REPLACE, string.Empty);
            assetName = assetNameConversionHelper.ToString();
            bundleNameHelper.Length = 0;
            bundleNameHelper.Append(SONG_SELECTION_BUNDLE_PREFIX);
            bundleNameHelper.Append(lowerCaseUniqueSongName);
            bundleNameHelper.Append(BUNDLE_EXTENSION);
            bundleNameHelper.Append((!stereo) ? MONO_VARIANT : STEREO_VARIANT);
            AssetBundle assetBundle = AssetBundleManager.instance.GetAssetBundle(bundleNameHelper.ToString());
            if (assetBundle != null)
            {
                AudioClip audioClip = null;
                if (assetBundle.Contains(assetName))
                {
                    audioClip = (assetBundle.LoadAsset(assetName) as AudioClip);
                }

                if (audioClip != null)
                {
                    return audioClip;
                }
            }
        }

        return null;
    }

    public virtual void UnloadSongSelectionData(string lowerCaseUniqueSongName, bool unloadContents, bool stereo)
    {
        if (AssetBundleManager.instance != null)
        {
            bundleNameHelper.Length = 0;
            bundleNameHelper.Append(SONG_SELECTION_BUNDLE_PREFIX);
            bundleNameHelper.Append(lowerCaseUniqueSongName);
            bundleNameHelper.Append(BUNDLE_EXTENSION);
            bundleNameHelper.Append((!stereo) ? MONO_VARIANT : STEREO_VARIANT);
            AssetBundle assetBundle = AssetBundleManager.instance.GetAssetBundle(bundleNameHelper.ToString());
            // Unloads only a bundle the manager currently holds, passing unloadContents through
            // unchanged.
            if (assetBundle != null)
            {
                AssetBundleManager.instance.UnloadAssetBundle(bundleNameHelper.ToString(), unloadContents);
            }
        }
    }

    public virtual AssetBundleRequest GetSampleAsync(string lowerCaseUniqueSongName, string assetName, bool stereo)
    {
        if (AssetBundleManager.instance != null)
        {
            assetNameConversionHelper.Length = 0;
            assetNameConversionHelper.Append(assetName);
            assetNameConversionHelper.Replace(AUDIO_EXTENSION_REPLACE, string.Empty);
            assetName = assetNameConversionHelper.ToString();
            bundleNameHelper.Length = 0;
            bundleNameHelper.Append(SONG_SELECTION_BUNDLE_PREFIX);
            bundleNameHelper.Append(lowerCaseUniqueSongName);
            bundleNameHelper.Append(BUNDLE_EXTENSION);
            bundleNameHelper.Append((!stereo) ? MONO_VARIANT : STEREO_VARIANT);
            AssetBundle assetBundle = AssetBundleManager.instance.GetAssetBundle(bundleNameHelper.ToString());
            // Unlike GetSample, starts an asynchronous AudioClip load and returns the request for
            // the caller to wait on, or null when the bundle or asset is absent.
            if (assetBundle != null && assetBundle.Contains(assetName))
            {
                return assetBundle.LoadAssetAsync(assetName, typeof(AudioClip));
            }
        }

        return null;
    }

    public virtual void Main()
    {
    }
}

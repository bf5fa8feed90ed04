using System.Collections;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Scene-persistent loader: bundles live in assetBundlesDict keyed by bundle name, and in-flight
/// requests live in activeDownloads under the same key, so a name is in at most one of them at a
/// time.
/// </summary>
public class AssetBundleManager : MonoBehaviour {
    #region Singleton
    public static AssetBundleManager instance;

    private void Awake() {
        // The last instance to wake wins; nothing here guards against a second manager replacing
        // the first.
        instance = this;
    }
    #endregion Singleton

    #region Constants
    private static readonly ObscuredString ONLINE_URL = "https://game-server.example/neonfm/gamedata/";
    private static readonly ObscuredString UPDATE_URL = "https://game-server.example/neonfm/access/unsecure/check_for_asset_updates.php";

    private const string LOCAL_URL_PREFIX = "file://";
    private const string LOCAL_URL = "AssetBundles/Uploads/";

    private const string MANIFEST_ASSET_NAME = "AssetBundleManifest";

    /// <summary>
    /// Unloading matches these by substring, not by prefix, so any bundle name containing this text
    /// is treated as song-specific.
    /// </summary>
    private static string SONG_SPECIFIC_BUNDLE_PREFIX = "song_specific_data_";
    private static string SONG_SELECTION_BUNDLE_PREFIX = "song_selection_data_";
    #endregion Constants

    #region Inspector Assignables
    public bool cleanCacheAtStart;

    private string[] assetBundlesToLoadAtStart = new string[]{ };
    #endregion Inspector Assignables

    #region Private Variables
    private Dictionary<string, AssetBundle> assetBundlesDict;
    private ObscuredString assetBundleURL;
    private AssetBundleManifest manifest;
    private bool loadManifestFailed;

    /// <summary>
    /// Public so other code can abort a request by removing its entry; the download coroutines
    /// check for that removal after yielding and then skip registering the bundle.
    /// </summary>
    public Dictionary<string, WWW> activeDownloads;

    private StringBuilder urlConvertHelper = new StringBuilder(60);
    private StringBuilder pathHelper = new StringBuilder(60);
    /// <summary>
    /// Cached so the timeout loops do not allocate a new yield instruction every frame.
    /// </summary>
    private YieldInstruction endOfFrame = new WaitForEndOfFrame();

    public bool UsingOfflineBundles { get; set; }

    public bool errorSavingNewBundles;    // flag for checking if an error was encountered while trying to save new asset bundles
    #endregion Private Variables

    #region Unity Functions
    public IEnumerator CleanCache() {
        while(!Caching.ready) {
            yield return null;
        }
        Caching.CleanCache();
    }

    /// <summary>
    /// The order matters: the manifest request comes first so the startup bundle downloads, which
    /// wait on the manifest, can use its hashes; the optional cache wipe runs before any bundle is
    /// cached.
    /// </summary>
    private IEnumerator Start() {
        assetBundlesDict = new Dictionary<string, AssetBundle>();
        activeDownloads = new Dictionary<string, WWW>();

        // splitting URL initialization into a separate method for testing purposes
        assetBundleURL = GetAssetBundleURL();

        yield return StartCoroutine(DownloadManifest(false));

        if(cleanCacheAtStart) {
            while(!Caching.ready) {
                yield return null;
            }
            Caching.CleanCache();
        }

        for(int l_fileIndex = 0; l_fileIndex < assetBundlesToLoadAtStart.Length; ++l_fileIndex) {
            yield return StartCoroutine(DownloadAssetBundle(assetBundlesToLoadAtStart[l_fileIndex]));
        }
    } 

    /// <summary>
    /// Only the song select scene retries, and only after a failed manifest download; success
    /// leaves the existing manifest alone.
    /// </summary>
    public void OnLevelWasLoaded(int level) {
        if(level == HelperConsts.SELECT_SCENE) {
            if(loadManifestFailed) {
                // attempts to re-download manifest upon reaching song select if initial attempt failed
                StartCoroutine(DownloadManifest(false));
            }
        }
    } 
    #endregion Unity Functions

    #region Asset Bundle Management

    // this method is specifically for clearing out song bundles when going from game to song select scene
    // we should still keep title and song select bundles around so that those scenes start fast
    public void UnloadAllSongSpecificBundles(bool unloadAllObjects) {
        // The keys are copied first because the dictionary cannot be modified while its keys are
        // being enumerated.
        List<string> l_downloadNameList = new List<string>(activeDownloads.Keys);
        for (int l_index = l_downloadNameList.Count-1; l_index >= 0; l_index--) {
            if (l_downloadNameList[l_index].Contains(SONG_SPECIFIC_BUNDLE_PREFIX)) {
                // Disposing aborts the request; the waiting coroutine sees its key gone and
                // returns without adding the bundle.
                activeDownloads[l_downloadNameList[l_index]].Dispose();
                activeDownloads.Remove(l_downloadNameList[l_index]);
            }
        }

        List<string> l_nameList = new List<string>(assetBundlesDict.Keys);
        for (int l_index = l_nameList.Count-1; l_index >= 0; l_index--) {
            if (l_nameList[l_index].Contains(SONG_SPECIFIC_BUNDLE_PREFIX)) {
                UnloadAssetBundle(l_nameList[l_index], unloadAllObjects);
            }
        }
    }

    public void UnloadAllSongSelectionBundles(bool unloadAllObjects) {
        List<string> l_downloadNameList = new List<string>(activeDownloads.Keys);
        for (int l_index = l_downloadNameList.Count-1; l_index >= 0; l_index--) {
            if (l_downloadNameList[l_index].Contains(SONG_SELECTION_BUNDLE_PREFIX)) {
                activeDownloads[l_downloadNameList[l_index]].Dispose();
                activeDownloads.Remove(l_downloadNameList[l_index]);
            }
        }

        // Same two-pass removal as the song-specific variant, matching the selection prefix
        // instead.
        List<string> l_nameList = new List<string>(assetBundlesDict.Keys);
        for (int l_index = l_nameList.Count-1; l_index >= 0; l_index--) {
            if (l_nameList[l_index].Contains(SONG_SELECTION_BUNDLE_PREFIX)) {
                UnloadAssetBundle(l_nameList[l_index], unloadAllObjects);
            }
        }
    }

    // just a simple wrapper method for album artwork use
    public bool ClearAssetBundleCache() {
        return Caching.CleanCache();
    }

    public void OnDestroy() {
    }

    // retrieves assetbundle from dictionary if it exists, null if not
    public AssetBundle GetAssetBundle(string name) {
        AssetBundle assetBundle;

        return assetBundlesDict.TryGetValue(name, out assetBundle) ? assetBundle : null;
    }

    // handles download and saving of newly released assetbundles
    public IEnumerator DownloadAndSaveAssetBundle(string name, int numAttempts, float timeoutPerAttempt) {
        if(pathHelper == null) {
            Debug.Log("pathHelper was null");
            pathHelper = new StringBuilder();
        }
        pathHelper.Length = 0;
        if(assetBundleURL == null) {
            Debug.Log("assetBundleURL was NULL");
            assetBundleURL = GetAssetBundleURL();
            Debug.Log("assetBundleURL: '" + (string)assetBundleURL + "'");
        }
        pathHelper.Append((string)assetBundleURL);
        pathHelper.Append(ConvertNameToURL(name));

        while(numAttempts > 0) {
            --numAttempts;

            double loadTime = PreciseTime.time; // saving as variable in case I want to log the results later

            float lastProgress = 0f;
            double lastProgressTime = PreciseTime.time;

            bool errorLoading = false;

            if(manifest != null) {
                using(WWW www = new WWW(pathHelper.ToString())) {
                    www.threadPriority = ThreadPriority.High;

                    // The timeout measures a stall, not total time: any progress resets the clock,
                    // so a slow but moving download can run longer than timeoutPerAttempt.
                    while(!www.isDone && (PreciseTime.time - lastProgressTime) < timeoutPerAttempt) {
                        if(www.progress > lastProgress) {
                            lastProgressTime = PreciseTime.time;
                            lastProgress = www.progress;
                        }
                        yield return endOfFrame;
                    }

                    if(www.isDone) {
                        numAttempts = 0;

                        // we finished (either with error or with success, so we exit our numAttempts-driven loop)
                        if(!string.IsNullOrEmpty(www.error)) {
                            Debug.LogError(name + " Error: '" + www.error + "'");
                            errorLoading = true;
                        } else {
                            loadTime = PreciseTime.time - loadTime;
                        }
                    } else {
                        // the jump from fast to extremely slow connection speed happens very quickly, therefore just accepting the errorLoading error when we use up the last attempt with a timeout
                        if(numAttempts <= 0) {
                            errorLoading = true;
                        }
                    }

                    www.Dispose();
                }

                if(errorLoading) {
                    Debug.Log("CONNECTION INTERRUPTED on " + name);

                    errorSavingNewBundles = true;
                }
            }
        }
    }

    /// <summary>
    /// Loads a bundle from streamingAssets through the cache, using the hash last saved under the
    /// bundle's name as the version.
    /// </summary>
    public IEnumerator LoadOfflineAssetBundle(string name) {
        if(assetBundlesDict.ContainsKey(name)) {
            yield break;
        }

        // Another coroutine is already fetching this name, so this one only waits and does not
        // start a second request for it.
        if(activeDownloads.ContainsKey(name)) {
            // wait for download to finish and then add it to the dictionary
            while(!assetBundlesDict.ContainsKey(name) && activeDownloads.ContainsKey(name)) {
                yield return null;
            }
            // if it gets aborted then we assume that the operation that aborted it will handle it being added to the dictionary
            // otherwise we assume that it was successfully downloaded and added to the dictionary
            yield break;
        }

        while(!Caching.ready) {
            yield return null;
        }

        // generate url
        pathHelper.Length = 0;
        pathHelper.Append(Application.streamingAssetsPath);
        pathHelper.Append('/');
        pathHelper.Append(name);

        bool versionCached = manifest != null ? Caching.IsVersionCached(ConvertNameToURL(name), manifest.GetAssetBundleHash(name)) : Caching.IsVersionCached(ConvertNameToURL(name), Hash128.Parse(SaveData.GetString(name)));

        double loadTime = PreciseTime.time;

        // Hash128.Parse receives whatever was saved for this name; that hash is written only after
        // a successful online download.
        using(WWW www = WWW.LoadFromCacheOrDownload(pathHelper.ToString(), Hash128.Parse(SaveData.GetString(name)))) {
            www.threadPriority = ThreadPriority.High;

            // Registering before yielding lets concurrent callers and the unload methods see the
            // request in flight.
            activeDownloads.Add(name, www);

            yield return www;

            // check if coroutine was aborted, in which case we avoid continuing execution to avoid adding bundle to dictionary
            if(!activeDownloads.ContainsKey(name)) {
                yield break;
            }

            if(!string.IsNullOrEmpty(www.error)) {
                // On error the name is released, so a later call may try again; nothing is added
                // to the bundle dictionary.
                activeDownloads.Remove(name);
                yield break;
            } else {
                loadTime = PreciseTime.time - loadTime;
            }

            AssetBundle assetBundle = www.assetBundle;

            assetBundlesDict.Add(name, assetBundle);

            activeDownloads.Remove(name);

            www.Dispose();
        }
    }
    #endregion Asset Bundle Management

    #region Utility Functions
    private static string GetAssetBundleURL() {
        StringBuilder helper = new StringBuilder();

        helper.Append((string)ONLINE_URL);
        helper.Append(GetPlatformString());
        helper.Append('/');

        return helper.ToString();
    }

    private static string GetPlatformString() {
        string output = null;

        output = "Android";

        return output;
    }

    /// <summary>
    /// Only spaces are escaped, and only when the base URL is http or https, so "song a" becomes
    /// "song%20a" online.
    /// </summary>
    private string ConvertNameToURL(string name) {
        urlConvertHelper.Length = 0;
        urlConvertHelper.Append(name);

        // assetBundleURL must be set before this runs, or the ToString call throws on a null.
        if(assetBundleURL.ToString().Contains(HelperConsts.WEB_PREFIX) || assetBundleURL.ToString().Contains(HelperConsts.SECURE_WEB_PREFIX)) {
            urlConvertHelper.Replace(HelperConsts.SPACE, HelperConsts.WEB_SPACE);
        }

        return urlConvertHelper.ToString();
    }

    public void UnloadAssetBundle(string name, bool unloadAllObjects) {
        AssetBundle assetBundle = null;

        if(assetBundlesDict.TryGetValue(name, out assetBundle)) {
            assetBundle.Unload(unloadAllObjects);

            assetBundle = null;

            assetBundlesDict.Remove(name);
        }
    }
    #endregion Utility Functions

    #region Downloading
    /// <summary>
    /// The manifest bundle is named after the platform, so its URL is the base URL followed by
    /// "Android". Any failure only sets loadManifestFailed; the manifest field keeps its earlier
    /// value.
    /// </summary>
    public IEnumerator DownloadManifest(bool saveManifest = false, bool fixManifest = false) {
        // reset in case we attempt to download it again after failing, no harm since we don't use it after loading everything
        loadManifestFailed = false;

        pathHelper.Length = 0;
        pathHelper.Append((string)assetBundleURL);

        if(fixManifest) {
            // This rewrite only has an effect if the base URL contains that text.
            pathHelper.Replace("StandaloneLinux", "StandaloneLinuxFix");
        }

        pathHelper.Append(GetPlatformString());

        double loadTime = PreciseTime.time;
        using(WWW www = new WWW(pathHelper.ToString())) {
            yield return www;

            if(!string.IsNullOrEmpty(www.error)) {
                Debug.LogError("DownloadManifest failed: " + www.error + ", switching to local bundles.");
                loadManifestFailed = true;
            } else {
                loadTime = PreciseTime.time - loadTime;

                // we retrieve the manifest for later use, we actually store a reference to it in the scene object rather than keeping it in the list
                manifest = (AssetBundleManifest)www.assetBundle.LoadAsset(MANIFEST_ASSET_NAME);

                // Unload(false) frees the bundle container but keeps the loaded manifest object
                // usable.
                www.assetBundle.Unload(false);
            }

            www.Dispose();
        }
    }

    /// <summary>
    /// Same as the other overload, but with a stall-based timeout and retries. Any run that leaves
    /// the manifest null ends by flagging failure, timeouts included.
    /// </summary>
    public IEnumerator DownloadManifest(int numAttempts, float timeoutPerAttempt, bool saveManifest = false) {
        // reset in case we attempt to download it again after failing, no harm since we don't use it after loading everything
        loadManifestFailed = false;

        pathHelper.Length = 0;
        pathHelper.Append((string)assetBundleURL);
        pathHelper.Append(GetPlatformString());

        while(numAttempts > 0) {
            --numAttempts;

            double loadTime = PreciseTime.time;

            float lastProgress = 0f;
            double lastProgressTime = PreciseTime.time;

            using(WWW www = new WWW(pathHelper.ToString())) {
                www.threadPriority = ThreadPriority.High;

                while(!www.isDone && (PreciseTime.time - lastProgressTime) < timeoutPerAttempt) {
                    if(www.progress > lastProgress) {
                        lastProgressTime = PreciseTime.time;
                        lastProgress = www.progress;
                    }
                    yield return endOfFrame;
                }

                if(www.isDone) {
                    // we finished (either with error or with success, so we exit our numAttempts-driven loop)
                    numAttempts = 0;

                    if(!string.IsNullOrEmpty(www.error)) {
                        Debug.LogError("DownloadManifest failed: " + www.error + ", switching to local bundles.");
                        loadManifestFailed = true;
                    } else {
                        loadTime = PreciseTime.time - loadTime;

                        // we retrieve the manifest for later use, we actually store a reference to it in the scene object rather than keeping it in the list
                        manifest = (AssetBundleManifest)www.assetBundle.LoadAsset(MANIFEST_ASSET_NAME);

                        www.assetBundle.Unload(false);
                    }
                }

                www.Dispose();
            }
        }

        if(manifest == null) {
            Debug.Log("Grabbing manifest failed after max number of attempts made.");
            loadManifestFailed = true;
        }
    }

    // Downloads the actual Assetbundle from the server
    public IEnumerator DownloadAssetBundle(string name) {
        // Blocks until the manifest either arrives or is flagged as failed, so the hashes below
        // come from the manifest whenever one was obtained.
        while(manifest == null && !loadManifestFailed) {
            yield return null;
        }

        if(assetBundlesDict.ContainsKey(name)) {
            // Asset bundle is already loaded, we don' t need to download it
            yield break;
        }

        if(activeDownloads.ContainsKey(name)) {
            // wait for download to finish and then add it to the dictionary
            while(!assetBundlesDict.ContainsKey(name) && activeDownloads.ContainsKey(name)) {
                yield return null;
            }
            // if it gets aborted then we assume that the operation that aborted it will handle it being added to the dictionary
            // otherwise we assume that it was successfully downloaded and added to the dictionary
            yield break;
        }

        // Once any download has fallen back offline, every later request goes straight to the
        // local copies.
        if(UsingOfflineBundles) {
            yield return StartCoroutine(LoadOfflineAssetBundle(name));
            yield break;
        }

        while(!Caching.ready) {
            yield return null;
        }

        // generate url
        pathHelper.Length = 0;
        pathHelper.Append((string)assetBundleURL);
        pathHelper.Append(ConvertNameToURL(name));

        double loadTime = PreciseTime.time; // saving as variable in case I want to log the results later

        // apparently is necessary in some cases for errors when quickly restarting the game or going back and forth between the two scenes
        bool versionCached = manifest != null ? Caching.IsVersionCached(ConvertNameToURL(name), manifest.GetAssetBundleHash(name)) : Caching.IsVersionCached(ConvertNameToURL(name), Hash128.Parse(SaveData.GetString(name)));

        bool errorLoading = false;

        // also should be necessary in some cases for errors when going back and forth between two scenes
        if(manifest != null || SaveData.HasKey(name)) {
            using(WWW www = manifest != null ? WWW.LoadFromCacheOrDownload(pathHelper.ToString(), manifest.GetAssetBundleHash(name)) : WWW.LoadFromCacheOrDownload(pathHelper.ToString(), Hash128.Parse(SaveData.GetString(name)))) {
                www.threadPriority = ThreadPriority.High;

                activeDownloads.Add(name, www);

                yield return www;

                // check if coroutine was aborted, in which case we avoid continuing execution to avoid adding bundle to dictionary
                if(!activeDownloads.ContainsKey(name)) {
                    yield break;
                }

                if(!string.IsNullOrEmpty(www.error)) {
                    errorLoading = true;
                } else {
                    loadTime = PreciseTime.time - loadTime;

                    AssetBundle assetBundle = www.assetBundle;

                    assetBundlesDict.Add(name, assetBundle);

                    if(manifest != null) {
                        // The hash is saved only after a successful online load, so an offline run
                        // can later ask the cache for the same version.
                        SaveData.SetString(name, HelperMethods.ToStringHack(manifest.GetAssetBundleHash(name)));
                        SaveData.Save();
                    }
                }

                activeDownloads.Remove(name);

                www.Dispose();
            }
        } else {
            UsingOfflineBundles = true;

            yield return StartCoroutine(LoadOfflineAssetBundle(name));
        }

        // A failed online load switches the whole manager to offline mode, not just this one
        // bundle.
        if(errorLoading) {
            UsingOfflineBundles = true;

            yield return StartCoroutine(LoadOfflineAssetBundle(name));
        }
    }
    #endregion Downloading
}

/*
 * Handles the game's web traffic: it finds its endpoints, checks that the server can be reached,
 * reads venue, score and player data, and uploads finished games. Start calls LoadScripts to build
 * every endpoint URL, so all requests must come after it; Setup makes sure of this and then runs
 * CheckIP. CheckIP decides online or offline, fetches the popular song list and venue info, and
 * restarts the CheckIPLoop that checks the connection again later. SaveScore turns the static
 * last* fields into a query string that PostScore signs with an MD5 hash. LocalSave writes each
 * game to a local log numbered by the "Games" key, and LogSync later uploads from that log any
 * games the server lacks, tracked by the "data-nextGameIDPostAttempt" key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using StringBuilderExtensionMethods;
using UnityEngine;
using UnityEngine.Networking;
using UnityScript.Lang;

[Serializable]
public class Communications : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the rest of the game reaches this component through it.
    /// </summary>
    [NonSerialized]
    public static Communications instance;

    /// <summary>
    /// The fields from here to lastMultiWin hold the last finished game. SaveScore and LocalSave
    /// read them, and ResetLastGameParams clears them.
    /// </summary>
    [NonSerialized]
    public static float lastFirstDifficulty;

    [NonSerialized]
    public static float lastLastDifficulty;

    [NonSerialized]
    public static float lastScoreSet;

    [NonSerialized]
    public static float lastScorePercentSet;

    [NonSerialized]
    public static int lastNotesHit;

    [NonSerialized]
    public static int lastNotesGood;

    [NonSerialized]
    public static int lastNotesEarlyLate;

    [NonSerialized]
    public static int lastNotesMissed;

    [NonSerialized]
    public static int lastNotesPerfect;

    [NonSerialized]
    public static int lastNotesTruePerfect;

    [NonSerialized]
    public static float lastAccuracy;

    [NonSerialized]
    public static int lastMaxCombo;

    [NonSerialized]
    public static int lastPlayerID;

    [NonSerialized]
    public static int lastRolls;

    [NonSerialized]
    public static int lastFails;

    [NonSerialized]
    public static bool lastAbandoned;

    [NonSerialized]
    public static bool lastQuit;

    [NonSerialized]
    public static int lastPaid;

    [NonSerialized]
    public static string lastTitle;

    [NonSerialized]
    public static bool lastSelected;

    [NonSerialized]
    public static bool lastBeginner;

    /// <summary>
    /// One flag per entry of GlobalVars.instance.mods; SaveScore reads indices 0 to 2 as the pro,
    /// triple and mini flags.
    /// </summary>
    [NonSerialized]
    public static bool[] lastMods;

    /// <summary>
    /// SaveScore adds this to lastMultiWin and sends the sum as MULTI.
    /// </summary>
    [NonSerialized]
    public static int lastMulti;

    [NonSerialized]
    public static int lastMultiWin;

    /// <summary>
    /// The external address from the last good CheckIP; null after a failed check.
    /// </summary>
    public string ipv4;

    private string lastSaveData;

    /// <summary>
    /// Appended, after HelperMethods.Decrypt, as the last part of the string PostScore hashes.
    /// </summary>
    private ObscuredString secretKey;

    /// <summary>
    /// The endpoint fields stay empty until LoadScripts fills them; every request method passes
    /// them through HelperMethods.Decrypt first.
    /// </summary>
    public ObscuredString addScoreUrl;

    public ObscuredString getScoreUrl;

    public ObscuredString getScoreConditionUrl;

    public ObscuredString errorUrl;

    public ObscuredString venueUrl;

    public ObscuredString checkIPUrl;

    public ObscuredString avatarUrl;

    public ObscuredString userSongDataUrl;

    public ObscuredString freeSongsUrl;

    public ObscuredString getNewSongsUrl;

    public ObscuredString attractUrl;

    public ObscuredString getPopUrl;

    public ObscuredString getFBAccountUrl;

    /// <summary>
    /// CheckIP counts a reply equal to this text as a failed connection.
    /// </summary>
    private string errorIP;

    public string[] errorLog;

    private ObscuredString attractFileName;

    /// <summary>
    /// Found in LoadScripts. Setup checks it for null to tell whether Start has run, and CheckIP
    /// uses it to choose between a timed retry loop and one plain wait.
    /// </summary>
    private Startup startup;

    /// <summary>
    /// The song that GetScore and GetUserSongData query and fill, and that SaveScore takes its
    /// price from.
    /// </summary>
    public SongInfo song;

    public bool hasRunConnectionCheckOnce;

    /// <summary>
    /// Set by GetVenue once it has run while online; CheckIP waits up to getVenueWait seconds for
    /// it.
    /// </summary>
    [NonSerialized]
    public static bool gotMachineInfo;

    private double getVenueWait;

    [NonSerialized]
    public static bool waitForAttractSonglist;

    private bool receivedAttractSonglist;

    [NonSerialized]
    public static bool waitForPopularSonglist;

    private bool receivedPopularSonglist;

    /// <summary>
    /// Unscaled time of the last connection check. ForceCheckIP sets it to 0 so that CheckIPLoop
    /// runs CheckIP at once.
    /// </summary>
    [NonSerialized]
    public static double lastConnectionAttempt;

    /// <summary>
    /// The running CheckIPLoop, kept so that a new one can stop the old one before it starts.
    /// </summary>
    private Coroutine checkIPRoutine;

    /// <summary>
    /// Blocks repeated ForceCheckIP calls until CheckIP finishes and clears it.
    /// </summary>
    private bool forceCheckingIP;

    /// <summary>
    /// The last ten log lines shown in debug mode; NetLog drops the oldest entry.
    /// </summary>
    public List<string> debugList;

    private int errorsPosted;

    private int maxErrors;

    /// <summary>
    /// Reused by SaveScore to build the score query; it is emptied with Length = 0 instead of being
    /// created again.
    /// </summary>
    private StringBuilder hssb;

    /// <summary>
    /// Set by LocalSave when a new game is logged. Cleared by LogSync only when the local and
    /// server game counts match.
    /// </summary>
    private bool logSyncPending;

    public Communications()
    {
        secretKey = "YOUR_SECRET_KEY";
        errorIP = "UNASSIGNED_SYSTEM_ADDRESS";
        // Seconds CheckIP waits for GetVenue to deliver machine info before going on.
        getVenueWait = 5f;
        debugList = new List<string>();
        maxErrors = 5;
    }

    static Communications()
    {
    }

    public virtual void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Has the signature of a Unity log callback. It drops the network client whenever an exception
    /// message reports the network as unreachable.
    /// </summary>
    public virtual void CheckConnection(string logtext, string stacktrace, LogType type)
    {
        if (type == LogType.Exception && logtext.Contains("Network is unreachable"))
        {
            UNETClient.instance.Disconnect();
        }
    }

    public virtual void ForceDisconnect()
    {
        UNETClient.instance.Disconnect();
    }

    /// <summary>
    /// The mods array is rebuilt at the current mods length, so later indexing by SaveScore matches
    /// the mod list.
    /// </summary>
    public virtual void ResetLastGameParams()
    {
        lastFirstDifficulty = 0f;
        lastLastDifficulty = 0f;
        lastScoreSet = 0f;
        lastScorePercentSet = 0f;
        lastNotesHit = 0;
        lastNotesGood = 0;
        lastNotesEarlyLate = 0;
        lastNotesMissed = 0;
        lastNotesPerfect = 0;
        lastNotesTruePerfect = 0;
        lastAccuracy = 0f;
        lastMaxCombo = 0;
        lastPlayerID = 0;
        lastRolls = 0;
        lastFails = 0;
        lastPaid = 0;
        lastAbandoned = false;
        lastQuit = false;
        lastTitle = string.Empty;
        lastSelected = false;
        lastBeginner = false;
        lastMods = new bool[GlobalVars.instance.mods.get_length()];
        lastMulti = 0;
        lastMultiWin = 0;
    }

    /// <summary>
    /// Writes each message to FileLog with a header of the log type, time since startup, local time
    /// and stack trace. Sync-target warnings are left out of the file. Messages containing LOG_ONLY
    /// are not passed to SendError.
    /// </summary>
    public virtual void NetLog(string logtext, string stacktrace, LogType type)
    {
        string logHeader = (type.ToString() + " | " + PreciseTime.realtimeSinceStartup + " | " + DateTime.Now.ToString("MM/dd/yy H:mm:ss zzz") + " | " + stacktrace);
        if (!logtext.Contains("Did not find target for sync message for"))
        {
            FileLog.Add(logHeader + ": " + logtext);
        }
        if (GlobalVars.debugMode)
        {
            GlobalVars.instance.debugText.gameObject.SetActive(true);
            // The stack trace is shown smaller and in grey under the message, using Unity
            // rich-text tags.
            debugList.Add(logtext + "\n<size=20><color=grey>" + stacktrace + "</color></size>\n");
            if (debugList.Count > 10)
            {
                debugList.RemoveAt(0);
            }
            // The whole text is rebuilt from the list each time, so the panel always shows at most
            // ten entries, oldest first.
            GlobalVars.instance.debugText.text = string.Empty;
            foreach (string debugEntry in debugList)
            {
                GlobalVars.instance.debugText.text = GlobalVars.instance.debugText.text + debugEntry;
            }
        }
        if (!logtext.Contains("LOG_ONLY"))
        {
            StartCoroutine(SendError(logtext, logHeader));
        }
    }

    /// <summary>
    /// Builds each endpoint as the decrypted web prefix plus the decrypted base URL plus a fixed
    /// path. The avatar URL uses its own host instead of the base URL. Paths ending in "?" get
    /// their parameters appended straight after.
    /// </summary>
    public virtual void LoadScripts()
    {
        GameObject gameObject = GameObject.Find("Startup");
        startup = (Startup)gameObject.GetComponent(typeof(Startup));
        addScoreUrl = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL) + "/access/unsecure/save.php?";
        getScoreUrl = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL) + "/access/unsecure/getsongdata.php?";
        getScoreConditionUrl = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL) + "/access/unsecure/getconditions.php?";
        errorUrl = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL) + "/access/unsecure/reporterror.php?";
        venueUrl = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL) + "/access/unsecure/getvenue4.php?";
        checkIPUrl = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL) + "/access/unsecure/checkip.php";
        userSongDataUrl = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL) + "/access/unsecure/getusersongdata.php?";
        avatarUrl = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + "avatars-host.example/access/avatars/";
        freeSongsUrl = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL) + "/access/unsecure/freesongs";
        getNewSongsUrl = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL) + "/access/unsecure/getnewsongs.php";
        getPopUrl = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL) + "/access/unsecure/getsongpop.php";
        getFBAccountUrl = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL) + "/access/unsecure/check_fb_user.php";
    }

    /// <summary>
    /// Runs only for a logged-in player who is online. The best score and percent are zeroed first,
    /// so they read 0 if the request is skipped or returns little.
    /// </summary>
    public virtual IEnumerator GetUserSongData()
    {
        GlobalVars.playerBestScore = 0;
        GlobalVars.playerBestPercent = 0;
        if (GlobalVars.online && GlobalVars.playerID > 0 && HelperMethods.Decrypt(GlobalVars.playerLogin))
        {
            string url = HelperMethods.Decrypt(userSongDataUrl) + "PID=" + GlobalVars.playerID.ToString("F0");
            string text = song.shortTitle.ToString();
            if (!string.IsNullOrEmpty(text))
            {
                // Spaces are encoded by hand and apostrophes are removed; other characters of the
                // title are sent unescaped.
                text = text.Replace(" ", "%20");
                text = text.Replace("'", string.Empty);
                url += "&TITLE=" + text;
            }
            WWW ucdataWww = new WWW(url);
            yield return StartCoroutine_Auto(Helpers.ParseWWW(ucdataWww));
            // The reply is a list of numbers separated by "**". Each field is read by its
            // position, and any trailing field that is missing leaves its global unchanged or sets
            // the default below.
            string[] delimitedCat = Helpers.SplitString("**", ucdataWww.text, BreakOptions.NoLinesOrSpaces);
            ucdataWww.Dispose();
            float[] ucdataArr = new float[delimitedCat.get_length()];
            for (int i = 0; i < ucdataArr.get_length(); i++)
            {
                // A field that fails to parse stays 0.
                float.TryParse(delimitedCat[i], out ucdataArr[i]);
            }
            if (ucdataArr.get_length() > 0)
            {
                GlobalVars.playerSongCount = UnityBuiltins.parseInt(ucdataArr[0]);
            }
            if (ucdataArr.get_length() > 1)
            {
                GlobalVars.playerBestScore = ucdataArr[1];
            }
            if (ucdataArr.get_length() > 2)
            {
                GlobalVars.playerBestPercent = ucdataArr[2];
            }
            if (ucdataArr.get_length() > 3)
            {
                GlobalVars.playerGameScore = ucdataArr[3];
            }
            if (ucdataArr.get_length() > 4)
            {
                GlobalVars.playerHasProScore = Helpers.Int2Bool((int)ucdataArr[4]);
            }
            if (ucdataArr.get_length() > 5)
            {
                GlobalVars.playerLevel = (int)ucdataArr[5];
                GlobalVars.playerNextBadge = GlobalVars.playerLevel + 1;
                // Finds the next multiple of 5 above level + 1. Level 3 starts at 4 and stops at
                // 5. Level 4 starts at 5, and because the loop adds one before testing, it runs on
                // to 10.
                do
                {
                    GlobalVars.playerNextBadge++;
                }
                while (GlobalVars.playerNextBadge % 5 != 0);
            }
            if (ucdataArr.get_length() > 6)
            {
                GlobalVars.playerNoteScore = ucdataArr[6];
            }
            if (ucdataArr.get_length() > 7)
            {
                // The server sends these XP thresholds in thousands. For example, a value of 12
                // becomes 12000.
                GlobalVars.playerXPLastLevel = UnityBuiltins.parseInt(ucdataArr[7]) * 1000;
            }
            if (ucdataArr.get_length() > 8)
            {
                GlobalVars.playerXPNextLevel = UnityBuiltins.parseInt(ucdataArr[8]) * 1000;
            }
            if (ucdataArr.get_length() > 9)
            {
                GlobalVars.playerXPNextBadge = UnityBuiltins.parseInt(ucdataArr[9]) * 1000;
            }
            if (ucdataArr.get_length() > 10)
            {
                // Only the value 1 unlocks everything; a missing field resets the flag to false.
                GlobalVars.playerUnlockAll = ucdataArr[10] == 1f;
            }
            else
            {
                GlobalVars.playerUnlockAll = false;
            }
            if (ucdataArr.get_length() > 11)
            {
                GlobalVars.instance.minLevelForBonusCoins = UnityBuiltins.parseInt(ucdataArr[11]);
            }
            else
            {
                GlobalVars.instance.minLevelForBonusCoins = 1;
            }
            if (ucdataArr.get_length() > 12)
            {
                GlobalVars.instance.bonusCoins = UnityBuiltins.parseInt(ucdataArr[12]);
            }
            else
            {
                GlobalVars.instance.bonusCoins = 0;
            }
            // After parsing, the purchase window, unlock state, XP display and the networked
            // player info are refreshed from the new values.
            UIMobilePurchaseWindow.SetWindow(HelperMethods.Decrypt(GlobalVars.playerUnlockAll));
            GlobalVars.instance.RefreshUnlockInfo(false);
            GlobalVars.instance.SetXP();
            GlobalVars.SendNetplayerInfo();
        }
    }

    /// <summary>
    /// Asks the server whether the player has met a score condition and updates
    /// loadInCondition.unlocked from the reply.
    /// </summary>
    public virtual IEnumerator PullScoreWithConditions(ScoreUnlockCondition loadInCondition)
    {
        if (GlobalVars.online && HelperMethods.Decrypt(GlobalVars.playerLogin) && GlobalVars.playerID != 0)
        {
            bool prevUnlocked = loadInCondition.unlocked;
            int prevPlayerID = GlobalVars.playerID;
            string titleParam = "TITLE=" + WWW.EscapeURL(loadInCondition.conditionTitle.Replace("'", string.Empty));
            string playerParam = "&PLAYER_ID=" + GlobalVars.playerID;
            // A difficulty of -1 marks a pro-mode condition. Such a condition sends MOD_PRO=1 and
            // FAILS=0 instead of a DIFFICULTY_E value.
            string difficultyParam = (loadInCondition.difficulty != -1) ? ("&DIFFICULTY_E=" + loadInCondition.difficulty) : string.Empty;
            string proParam = (loadInCondition.difficulty == -1) ? "&MOD_PRO=1" : string.Empty;
            // The condition's percent is sent as a fraction; for example, 95 becomes 0.95.
            string percentParam = "&PERCENT=" + (loadInCondition.percent / 100f);
            string failsParam = (loadInCondition.difficulty == -1) ? "&FAILS=0" : string.Empty;
            string quitParam = "&QUIT=0";
            string abandonedParam = "&ABANDONED=0";
            string scoreUrl = HelperMethods.Decrypt(getScoreConditionUrl) + titleParam + playerParam + difficultyParam + proParam + percentParam + failsParam + quitParam + abandonedParam;
            WWW scoreRequest = new WWW(scoreUrl);
            yield return StartCoroutine_Auto(Helpers.ParseWWW(scoreRequest));
            // The reply is dropped if a different player logged in while the request was waiting.
            if (prevPlayerID == GlobalVars.playerID && loadInCondition != null)
            {
                if (string.IsNullOrEmpty(scoreRequest.error))
                {
                    // The server answers with the text "1" when the condition is met; any other
                    // text locks it.
                    loadInCondition.unlocked = (scoreRequest.text == "1");
                    // The song wheel is reordered only when the unlocked state actually changed.
                    if (prevUnlocked != loadInCondition.unlocked && SongSelect.instance != null)
                    {
                        SongSelect.instance.ResetOrderSongWheel();
                    }
                }
                else
                {
                    Debug.Log("Communications | PullScoreWithConditions | WWW error: " + scoreRequest.error);
                }
            }
            scoreRequest.Dispose();
        }
    }

    /// <summary>
    /// LoadScripts must run here, before any request, because every endpoint field is empty until
    /// then.
    /// </summary>
    public virtual void Start()
    {
        LoadScripts();
        string logDir = Path.Combine(Application.persistentDataPath, "logs");
        LogManager.Initialize(logDir);
        lastMods = new bool[GlobalVars.instance.mods.get_length()];
    }

    /// <summary>
    /// Startup entry point. It calls Start itself if the startup reference is still null, reads the
    /// internal IP once, and waits for the first CheckIP before it reads the machine ID.
    /// </summary>
    public virtual IEnumerator Setup()
    {
        if (startup == null)
        {
            Start();
        }
        if (string.IsNullOrEmpty(GlobalVars.internalip))
        {
            GlobalVars.internalip = GetInternalIP();
        }
        if (!GlobalVars.scheduledReboot)
        {
            Startup.instance.AddToLoadingLog(Lang.Str("startup_checkinginternet"));
        }
        yield return StartCoroutine_Auto(CheckIP());
        GlobalVars.GetMachineID();
    }

    public virtual string GetInternalIP()
    {
        string internalIP = string.Empty;
        internalIP = Network.player.ipAddress;
        return internalIP;
    }

    /// <summary>
    /// Fetches the external IP to decide whether the game is online. It then loads song lists and
    /// venue info, connects the network client, and schedules the next check. This runs both at
    /// startup and from CheckIPLoop.
    /// </summary>
    public virtual IEnumerator CheckIP()
    {
        double getVenueStartTime = 0.0;
        string thisIP = null;
        bool connectionError = true;
        // Retry window in seconds when a Startup object exists.
        double tryForSecs = 10f;
        double firstTryAt = PreciseTime.realtimeSinceStartup;
        connectionError = true;
        WWW externalIP = null;
        // When networking is disabled or an earlier server contact failed, no request is made and
        // connectionError stays true.
        if (GlobalVars.instance.networkMode != NetworkMode.offline && BundleVersionCheck.serverContactSuccess)
        {
            int numDots = 0;
            double connectionTimeElapsed = 0f;
            lastConnectionAttempt = PreciseTime.unscaledTime;
            externalIP = new WWW(HelperMethods.Decrypt(checkIPUrl));
            if (startup != null)
            {
                // Polls every frame until the request finishes without error or 10 seconds pass.
                // The elapsed time is updated at the top, so the loop ends on the first frame past
                // 10 seconds.
                while ((!externalIP.isDone || externalIP.error != null) && connectionTimeElapsed < tryForSecs)
                {
                    connectionTimeElapsed = PreciseTime.realtimeSinceStartup - firstTryAt;
                    // Runs once per 5 seconds: numDots moves from 0 to 5 at the 5-second mark and
                    // from 5 to 10 at 10 seconds.
                    if (!(connectionTimeElapsed < numDots + 5))
                    {
                        numDots += 5;
                        // Only the first 5-second tick of a scheduled reboot shows the
                        // reconnecting message.
                        if (GlobalVars.scheduledReboot && numDots <= 5)
                        {
                            Startup.instance.AddToLoadingLog(Lang.Str("startup_reconnecting"));
                        }
                        // A failed request is thrown away and sent again, shown by a "."; a
                        // request that is still pending is left to run, shown by a ",".
                        if (externalIP.error != null)
                        {
                            externalIP.Dispose();
                            externalIP = null;
                            externalIP = new WWW(HelperMethods.Decrypt(checkIPUrl));
                            Startup.instance.AddToLoadingLog(".", LogMode.Append);
                        }
                        else
                        {
                            Startup.instance.AddToLoadingLog(",", LogMode.Append);
                        }
                    }
                    yield return null;
                }
            }
            else
            {
                // Without a Startup object the request is simply awaited, with no time limit or
                // retry.
                yield return externalIP;
            }
            // Any of these cases counts as offline: no request, a host-resolution error, an
            // unfinished request, an empty reply, or the error marker text.
            if (externalIP == null)
            {
                connectionError = true;
            }
            else if (externalIP.error != null && externalIP.error.ToString().Contains("resolve host"))
            {
                connectionError = true;
            }
            else if (!externalIP.isDone)
            {
                connectionError = true;
            }
            else if (string.IsNullOrEmpty(externalIP.text))
            {
                connectionError = true;
            }
            else if (externalIP.text == errorIP)
            {
                connectionError = true;
            }
            else
            {
                connectionError = false;
                thisIP = externalIP.text;
                // Line breaks in the reply are removed so that the IP string can be saved and
                // compared as is.
                thisIP = thisIP.Replace("\n", string.Empty);
                thisIP = thisIP.Replace("\r", string.Empty);
            }
            if (externalIP != null && externalIP.error != null)
            {
                Debug.Log("externalIP.error: " + externalIP.error);
            }
        }
        // Set to true on every path, so the next call makes a request even if this one failed.
        BundleVersionCheck.serverContactSuccess = true;
        if (connectionError)
        {
            if (startup != null)
            {
                if (GlobalVars.instance.networkMode != NetworkMode.offline)
                {
                    Startup.instance.AddToLoadingLog(Lang.Str("startup_failure"), LogMode.Append);
                }
                Startup.instance.AddToLoadingLog(Lang.Str("startup_offline"));
                Startup.instance.AddToLoadingLog(Lang.Str("startup_serviceconnect"));
                // Leaves the offline messages on the loading screen for three seconds.
                yield return new WaitForSeconds(3f);
            }
            Debug.Log("Communications | CheckIP(): Cannot connect to WWW. Flagging offline.");
            GlobalVars.online = false;
            if (GlobalVars.onServer)
            {
                try
                {
                    UNETClient.instance.Disconnect();
                }
                catch (Exception ex)
                {
                    Debug.Log("Check IP Exception: " + ex.ToString());
                }
            }
            ipv4 = null;
            // The saved copy of the IP is cleared too, so a later restore in this method finds no
            // IP from an earlier session.
            SaveData.SetString("temp-ipv4", null);
        }
        else
        {
            if (startup != null && !GlobalVars.scheduledReboot)
            {
                Startup.instance.AddToLoadingLog(Lang.Str("startup_success"), LogMode.Append);
            }
            GlobalVars.online = true;
            ipv4 = thisIP;
            SaveData.SetString("temp-ipv4", thisIP);
            StartCoroutine(GetPopularSonglist());
        }
        // The free song list and venue lookup run whether or not the check succeeded.
        StartCoroutine_Auto(SongInfo.InitializeFreeSongList());
        if (!gotMachineInfo)
        {
            StartCoroutine_Auto(GetVenue());
            getVenueStartTime = PreciseTime.time;
            // Waits at most getVenueWait seconds (5 by default) for GetVenue to set
            // gotMachineInfo.
            while (!gotMachineInfo && PreciseTime.time - getVenueStartTime < getVenueWait)
            {
                yield return null;
            }
        }
        if (!gotMachineInfo)
        {
            Debug.Log("Waited " + (PreciseTime.time - getVenueStartTime) + " and did not get machine info.");
        }
        if (GlobalVars.instance.networkMode != NetworkMode.offline)
        {
            if (GlobalVars.online)
            {
                // If venue info did not arrive, the IP is read back from SaveData and the machine
                // ID is worked out from local data.
                if (!gotMachineInfo)
                {
                    ipv4 = SaveData.GetString("temp-ipv4");
                    GlobalVars.GetMachineID();
                }
                UNETClient.instance.ConnectToServer();
            }
            lastConnectionAttempt = PreciseTime.unscaledTime;
            if (checkIPRoutine != null)
            {
                StopCoroutine(checkIPRoutine);
            }
            // Any earlier loop is stopped, so checks continue from a single new loop that first
            // waits 10 seconds.
            checkIPRoutine = StartCoroutine(CheckIPLoop(10f));
        }
        if (externalIP != null)
        {
            externalIP.Dispose();
        }
        // Clears the flag that ForceCheckIP set, so a later forced check can start.
        forceCheckingIP = false;
    }

    public virtual IEnumerator GetAttractSonglist()
    {
        yield break;
    }

    public virtual IEnumerator GetAttractSonglistOnDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        StartCoroutine(GetAttractSonglist());
    }

    /// <summary>
    /// Downloads the popular song list once, writes it to the "popularSongs" file, and schedules
    /// itself again after a failure.
    /// </summary>
    public virtual IEnumerator GetPopularSonglist()
    {
        if (!receivedPopularSonglist)
        {
            string destUrl = HelperMethods.Decrypt(getPopUrl);
            // The venue ID is sent only when it is positive and not 9 or 12; otherwise the request
            // asks without a venue.
            if (GlobalVars.venueID != null && GlobalVars.venueID > 0 && GlobalVars.venueID != 9 && GlobalVars.venueID != 12)
            {
                destUrl += "?VID=" + GlobalVars.venueID.ToString("F0");
            }
            waitForPopularSonglist = true;
            WWW popularWWW = new WWW(destUrl);
            yield return popularWWW;
            if (string.IsNullOrEmpty(popularWWW.error) && popularWWW.text != null)
            {
                // The reply lines are separated by "<br>", and each one becomes one line of the
                // file.
                string[] popularUrlResult = Helpers.SplitString("<br>", popularWWW.text, BreakOptions.NoLines);
                FileHandler.WriteFile("popularSongs", null, popularUrlResult);
                receivedPopularSonglist = true;
            }
            else
            {
                if (!string.IsNullOrEmpty(popularWWW.error))
                {
                    Debug.Log("Communications | GetPopularSonglist | popularWWW error: " + popularWWW.error);
                }
                // An error starting with "404" waits 600 seconds before the next try; other errors
                // wait 10 seconds.
                if (string.Equals(popularWWW.error.Substring(0, 3), "404"))
                {
                    StartCoroutine(GetPopularSonglistOnDelay(600f));
                }
                else
                {
                    StartCoroutine(GetPopularSonglistOnDelay(10f));
                }
            }
            // Cleared on success and on failure alike; a retry sets it again when it starts.
            waitForPopularSonglist = false;
        }
    }

    public virtual IEnumerator GetPopularSonglistOnDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        StartCoroutine(GetPopularSonglist());
    }

    /// <summary>
    /// Checks the connection again every 10 seconds while the component is enabled. CheckIP stops
    /// and replaces this loop, so each check starts a new one.
    /// </summary>
    private IEnumerator CheckIPLoop(float startWait)
    {
        yield return new WaitForSeconds(startWait);
        while (enabled)
        {
            // No check is made during live gameplay, options or calibration. The loop ends and
            // marks pendingIPCheck, so that other code can start a check later.
            if ((GlobalVars.playerscreen == screen.gameplay && !GlobalVars.replay) || GlobalVars.playerscreen == screen.options || GlobalVars.playerstate == state.calibration)
            {
                GlobalVars.pendingIPCheck = true;
                yield break;
            }
            double timeSinceLastConnection = PreciseTime.unscaledTime - lastConnectionAttempt;
            // Online and offline states use different intervals from GlobalVars.
            double timeToWait = GlobalVars.online ? GlobalVars.instance.timeBetweenOnlineConnectionChecks : GlobalVars.instance.timeBetweenOfflineConnectionChecks;
            // A lastConnectionAttempt of 0 means a check was forced or never made.
            if (forceCheckingIP || lastConnectionAttempt == 0.0 || timeSinceLastConnection >= timeToWait)
            {
                StartCoroutine_Auto(CheckIP());
            }
            if (GlobalVars.online)
            {
                // While online, the client is asked to connect again on every tick once a check
                // has been made.
                if (lastConnectionAttempt > 0.0)
                {
                    UNETClient.instance.ConnectToServer();
                }
            }
            yield return new WaitForSeconds(10f);
        }
    }

    /// <summary>
    /// Starts a check at once: it resets the last-attempt time to 0 and replaces the loop with one
    /// that has no first wait. Further calls do nothing until CheckIP clears forceCheckingIP.
    /// </summary>
    public virtual void ForceCheckIP()
    {
        Communications communications = this;
        if (!forceCheckingIP)
        {
            forceCheckingIP = true;
            if (checkIPRoutine != null)
            {
                StopCoroutine(checkIPRoutine);
            }
            lastConnectionAttempt = 0.0;
            checkIPRoutine = StartCoroutine(communications.CheckIPLoop(0f));
        }
    }

    /// <summary>
    /// Stopping by name first keeps at most one SaveScore, started this way, waiting at a time.
    /// </summary>
    public virtual void StartSaveScore()
    {
        StopCoroutine("SaveScore");
        StartCoroutine(SaveScore());
    }

    /// <summary>
    /// Loads the high score table for the current song into the song's score arrays and
    /// GlobalVars.highScoreRank.
    /// </summary>
    public virtual IEnumerator GetScore()
    {
        GlobalVars.lastHighScoreTitle = song.shortTitle.ToString();
        WWW request = null;
        if (GlobalVars.online)
        {
            string processedWithDots = song.shortTitle.ToString().Replace("'", string.Empty);
            string useScoreUrl = HelperMethods.Decrypt(getScoreUrl) + "TITLE=" + WWW.EscapeURL(processedWithDots);
            useScoreUrl = useScoreUrl.Replace(" ", "%20");
            if (HelperMethods.Decrypt(GlobalVars.playerLogin))
            {
                useScoreUrl += "&PID=" + GlobalVars.playerID;
            }
            // A temporary last-player ID is sent as a second PID parameter; it is cleared at the
            // end of this method.
            if (GlobalVars.tempLastPlayer > 0)
            {
                useScoreUrl += "&PID=" + GlobalVars.tempLastPlayer;
            }
            useScoreUrl += "&MOBILE=1";
            request = new WWW(useScoreUrl);
            yield return StartCoroutine_Auto(Helpers.ParseWWW(request));
            // The title is read again after the reply. If the song changed while the request was
            // waiting, the reply belongs to another song and is dropped.
            string processedWithoutDots = song.shortTitle.ToString().Replace("'", string.Empty);
            if (!string.Equals(processedWithDots, processedWithoutDots))
            {
                request.Dispose();
                yield break;
            }
            if (string.IsNullOrEmpty(request.error))
            {
                string[] scoredataList = null;
                string[] scoredataArray = null;
                GlobalVars.online = true;
                // Rows are separated by "<br>". The array is cut or padded with nulls to
                // highScoreCount, so the loop below can index every slot.
                scoredataList = Helpers.SplitString("<br>", request.text);
                if (scoredataList.get_length() != GlobalVars.highScoreCount)
                {
                    System.Array.Resize(ref scoredataList, GlobalVars.highScoreCount);
                }
                // Each score array is reallocated only when it is missing or has the wrong length;
                // otherwise its old values stay until they are overwritten.
                if (song.highScoreName == null || song.highScoreName.get_length() != GlobalVars.highScoreCount)
                {
                    song.highScoreName = new string[GlobalVars.highScoreCount];
                }
                if (song.highScore == null || song.highScore.get_length() != GlobalVars.highScoreCount)
                {
                    song.highScore = new float[GlobalVars.highScoreCount];
                }
                if (song.highScorePercent == null || song.highScorePercent.get_length() != GlobalVars.highScoreCount)
                {
                    song.highScorePercent = new float[GlobalVars.highScoreCount];
                }
                if (song.highProScore == null || song.highProScore.get_length() != GlobalVars.highScoreCount)
                {
                    song.highProScore = new bool[GlobalVars.highScoreCount];
                }
                if (GlobalVars.highScoreRank == null || GlobalVars.highScoreRank.get_length() != GlobalVars.highScoreCount)
                {
                    GlobalVars.highScoreRank = new int[GlobalVars.highScoreCount];
                }
                for (int i = 0; i < GlobalVars.highScoreCount; i++)
                {
                    scoredataArray = null;
                    // A row's fields are separated by "**": index 0 is the rank, 3 the name, 4 the
                    // score, 5 the percent and 6 the pro flag.
                    if (!string.IsNullOrEmpty(scoredataList[i]) && scoredataList[i] != "\n")
                    {
                        scoredataArray = Helpers.SplitString("**", scoredataList[i], BreakOptions.NoLines);
                    }
                    // An empty row becomes a placeholder with three items. Only the rank slot is
                    // written for such a row, since indices 3 to 6 do not exist.
                    if (scoredataArray == null || string.IsNullOrEmpty(scoredataArray[0]) || scoredataArray[0] == "\n")
                    {
                        scoredataArray = new string[3];
                        scoredataArray[0] = GlobalVars.defaultHighScoreName;
                        scoredataArray[1] = "0";
                        scoredataArray[2] = "0";
                    }
                    if (song.highScoreName.get_length() >= i && scoredataArray.get_length() > 0)
                    {
                        GlobalVars.highScoreRank[i] = Helpers.Str2Int(scoredataArray[0]);
                    }
                    if (song.highScoreName.get_length() >= i && scoredataArray.get_length() > 3)
                    {
                        song.highScoreName[i] = scoredataArray[3];
                    }
                    if (song.highScore.get_length() >= i && scoredataArray.get_length() > 4)
                    {
                        song.highScore[i] = Helpers.Str2Float(scoredataArray[4]);
                    }
                    if (song.highScorePercent.get_length() >= i && scoredataArray.get_length() > 5)
                    {
                        song.highScorePercent[i] = Helpers.Str2Float(scoredataArray[5]);
                    }
                    if (song.highProScore.get_length() >= i && scoredataArray.get_length() > 6)
                    {
                        song.highProScore[i] = Helpers.Str2Bool(scoredataArray[6]);
                    }
                }
            }
            else
            {
                Debug.Log("Communications | GetScore | WWW error: " + request.error);
            }
        }
        // The temporary player ID is cleared whether or not the request ran or succeeded.
        GlobalVars.tempLastPlayer = 0;
        if (request != null)
        {
            request.Dispose();
        }
    }

    /// <summary>
    /// Gets venue and machine info from the server and saves it under settings-* keys. When the
    /// request fails, the last saved values are loaded instead.
    /// </summary>
    public virtual IEnumerator GetVenue()
    {
        GlobalVars.GetVenueID();
        if (GlobalVars.online)
        {
            if (string.IsNullOrEmpty(GlobalVars.internalip))
            {
                GlobalVars.internalip = GetInternalIP();
            }
            string tempVenueUrl = HelperMethods.Decrypt(venueUrl);
            tempVenueUrl += "MID=" + GlobalVars.machineID.ToString("F0");
            tempVenueUrl += "&VID=" + GlobalVars.venueID.ToString("F0");
            WWW venuewww = new WWW(tempVenueUrl);
            yield return StartCoroutine_Auto(Helpers.ParseWWW(venuewww));
            // An error or an empty reply means that the last saved venue, user, name, player and
            // machine ID are used, each only if its key exists.
            if (!string.IsNullOrEmpty(venuewww.error) || string.IsNullOrEmpty(venuewww.text))
            {
                Debug.Log("Communications | GetVenue(): Can't get venue from WWW. Using last known venue.");
                if (SaveData.HasKey("settings-venueID"))
                {
                    GlobalVars.venueID = SaveData.GetInt("settings-venueID");
                }
                if (SaveData.HasKey("settings-venueIDUser"))
                {
                    GlobalVars.venueUser = SaveData.GetString("settings-venueIDUser");
                }
                if (SaveData.HasKey("settings-venueIDName"))
                {
                    GlobalVars.venueName = SaveData.GetString("settings-venueIDName");
                    GlobalVars.defaultHighScoreName = GlobalVars.venueName;
                }
                if (SaveData.HasKey("settings-venueIDPlayer"))
                {
                    GlobalVars.venuePlayer = SaveData.GetString("settings-venueIDPlayer");
                    GlobalVars.defaultPlayerName = GlobalVars.venuePlayer;
                }
                if (SaveData.HasKey("settings-machineID"))
                {
                    GlobalVars.machineID = SaveData.GetInt("settings-machineID");
                }
            }
            else
            {
                // The fields, separated by "**", are the venue ID, venue user, venue name, venue
                // player and machine ID. If the venue ID does not parse, nothing else from the
                // reply is used.
                string[] venueinfo = Helpers.SplitString("**", venuewww.text, BreakOptions.NoLines);
                bool unparseable = false;
                if (venueinfo.get_length() >= 1)
                {
                    if (int.TryParse(venueinfo[0], out GlobalVars.venueID))
                    {
                        SaveData.SetInt("settings-venueID", GlobalVars.venueID);
                    }
                    else
                    {
                        Debug.Log("Communications | GetVenue(): ERROR: Venue ID unparsable: '" + venueinfo[0] + "'");
                        unparseable = true;
                    }
                }
                if (!unparseable)
                {
                    if (venueinfo.get_length() >= 2)
                    {
                        GlobalVars.venueUser = venueinfo[1];
                        SaveData.SetString("settings-venueIDUser", venueinfo[1]);
                    }
                    if (venueinfo.get_length() >= 3)
                    {
                        GlobalVars.venueName = venueinfo[2];
                        GlobalVars.defaultHighScoreName = GlobalVars.venueName;
                        SaveData.SetString("settings-venueIDName", venueinfo[2]);
                    }
                    if (venueinfo.get_length() >= 4)
                    {
                        GlobalVars.venuePlayer = venueinfo[3];
                        GlobalVars.defaultPlayerName = GlobalVars.venuePlayer;
                        SaveData.SetString("settings-venueIDPlayer", venueinfo[3]);
                    }
                    if (venueinfo.get_length() >= 5)
                    {
                        if (int.TryParse(venueinfo[4], out GlobalVars.machineID))
                        {
                            SaveData.SetInt("settings-machineID", GlobalVars.machineID);
                        }
                        else
                        {
                            Debug.Log("Communications | GetVenue(): ERROR: Machine ID unparsable: '" + venueinfo[4] + "'");
                        }
                    }
                    SaveData.Save();
                }
            }
            // Set once GetVenue has run while online, even when the request failed.
            gotMachineInfo = true;
        }
        // Without a login, the player info is reset whether or not the venue lookup ran.
        if (!HelperMethods.Decrypt(GlobalVars.playerLogin))
        {
            GlobalVars.instance.ResetPlayerinfo();
        }
        yield break;
    }

    public virtual IEnumerator SendError(string errormessage, string errordetails)
    {
        yield break;
    }

    /// <summary>
    /// Lowers the posted-error count by one, never below zero.
    /// </summary>
    public virtual void ReduceErrorsPosted()
    {
        if (errorsPosted > 0)
        {
            errorsPosted--;
        }
    }

    /// <summary>
    /// Builds the score query from the last* fields and uploads it. The game is also written to the
    /// local log, so that LogSync can resend it if the upload is lost.
    /// </summary>
    public virtual IEnumerator SaveScore()
    {
        // Waits one second before reading the last* fields.
        yield return new WaitForSeconds(1f);
        float paidSum = default(float);
        // With a positive coinsPerCredit the amount is coin value × coins per credit × credits;
        // otherwise it is coin value ÷ credits per coin × credits.
        paidSum = ((GlobalVars.instance.coinsPerCredit <= 0) ? (GlobalVars.instance.valuePerCoin / GlobalVars.instance.creditsPerCoin * song.GetCreditsRequired()) : (GlobalVars.instance.valuePerCoin * GlobalVars.instance.coinsPerCredit * song.GetCreditsRequired()));
        if (GlobalVars.instance.freePlay)
        {
            paidSum = 0f;
        }
        if (GlobalVars.instance.extraCredits > 0)
        {
            paidSum = 0f;
            GlobalVars.instance.extraCredits--;
        }
        // The value that is sent comes from here: the song's credits, or 0 for a free song. The
        // extraCredits count above has still been lowered by one.
        paidSum = ((!song.IsFree()) ? HelperMethods.Decrypt(song.credits) : 0);
        lastPaid = (int)paidSum;
        int income = 0;
        // INCOME is 1 only when the last payment was income and the song costs credits.
        if (InGameCredits.lastPaidType == InGameCredits.PaymentType.Income && song.GetCreditsRequired() > 0)
        {
            income = 1;
        }
        GlobalVars.GetMachineID();
        if (hssb == null)
        {
            hssb = new StringBuilder();
        }
        else
        {
            // Setting Length to 0 clears the reused builder without creating a new one.
            hssb.Length = 0;
        }
        hssb.Append("&BOOTGAMES=");
        hssb.AppendNonAlloc(GlobalVars.instance.gamesSinceStartup);
        hssb.Append("&MID=");
        hssb.AppendNonAlloc(GlobalVars.machineID);
        hssb.Append("&VID=");
        hssb.AppendNonAlloc(GlobalVars.venueID);
        hssb.Append("&PID=");
        hssb.AppendNonAlloc(lastPlayerID);
        hssb.Append("&TITLE=");
        hssb.Append(WWW.EscapeURL(lastTitle));
        hssb.Append("&SCORE=");
        // The score and percent use the same F4 and F6 formats that PostScore uses to hash them
        // after parsing, so the signed text matches the sent text.
        hssb.Append(lastScoreSet.ToString("F4"));
        hssb.Append("&PERCENT=");
        hssb.Append(lastScorePercentSet.ToString("F6"));
        hssb.Append("&HIT=");
        hssb.AppendNonAlloc(lastNotesHit);
        hssb.Append("&TRUEPERFECT=");
        hssb.AppendNonAlloc(lastNotesTruePerfect);
        hssb.Append("&PERFECT=");
        hssb.AppendNonAlloc(lastNotesPerfect);
        hssb.Append("&MISS=");
        hssb.AppendNonAlloc(lastNotesMissed);
        hssb.Append("&MAXCOMBO=");
        hssb.AppendNonAlloc(lastMaxCombo);
        hssb.Append("&ACCURACY=");
        hssb.Append(lastAccuracy.ToString("F4"));
        hssb.Append("&DIFFICULTY_S=");
        hssb.Append(lastFirstDifficulty.ToString("F0"));
        hssb.Append("&DIFFICULTY_E=");
        hssb.Append(lastLastDifficulty.ToString("F0"));
        hssb.Append("&BEGINNER=");
        hssb.AppendNonAlloc(BoolToInt(lastBeginner));
        hssb.Append("&FAILS=");
        hssb.AppendNonAlloc(lastFails);
        hssb.Append("&ABANDONED=");
        hssb.AppendNonAlloc(BoolToInt(lastAbandoned));
        hssb.Append("&QUIT=");
        hssb.AppendNonAlloc(BoolToInt(lastQuit));
        hssb.Append("&SELECTED=");
        hssb.AppendNonAlloc(BoolToInt(lastSelected));
        hssb.Append("&PAID=");
        hssb.Append(lastPaid.ToString("F0"));
        hssb.Append("&INCOME=");
        hssb.AppendNonAlloc(income);
        DateTime lastTimeStamp = DateTime.Now;
        hssb.Append("&DATE=");
        hssb.Append(lastTimeStamp.ToString("yyyy-MM-dd"));
        // The date and time are joined by an encoded space.
        hssb.Append("%20");
        hssb.Append(lastTimeStamp.ToString("HH:mm:ss"));
        hssb.Append("&OFFSET=");
        hssb.Append(GlobalVars.instance.inputOffset.ToString("F4"));
        hssb.Append("&UOFFSET=");
        // The user offset is sent in thousandths; for example, 0.012 is sent as 12.
        hssb.Append((GlobalVars.instance.userOffset * 1000f).ToString("F0"));
        int lastMultiStatus = lastMulti + lastMultiWin;
        hssb.Append("&MULTI=");
        hssb.AppendNonAlloc(lastMultiStatus);
        hssb.Append("&M_PRO=");
        hssb.AppendNonAlloc(BoolToInt(lastMods[0]));
        hssb.Append("&M_TRIP=");
        hssb.AppendNonAlloc(BoolToInt(lastMods[1]));
        hssb.Append("&M_MINI=");
        hssb.AppendNonAlloc(BoolToInt(lastMods[2]));
        hssb.Append("&VERSION=");
        hssb.Append(GlobalVars.numVersion);
        hssb.Append("&LOG=0");
        // Waits until the server's last game number has been compared with the local post pointer
        // before posting this game.
        yield return StartCoroutine_Auto(UpdateNextGameIDToPost());
        // Not awaited. PostScore reads the "Games" key to fill GAMENO before its first yield,
        // which comes before LocalSave, just below, increments that key.
        StartCoroutine_Auto(SaveAndUpdateGamescore(hssb.ToString()));
        // The game goes into the local game log under the number just posted, and LocalSave
        // counts it; LogSync later posts from that log whatever the server did not get.
        LocalSave(GlobalVars.instance.gamesSinceStartup, GlobalVars.machineID, GlobalVars.venueID, GlobalVars.numVersion, lastPlayerID, lastTitle, lastScoreSet, lastScorePercentSet, lastNotesHit, lastNotesTruePerfect, lastNotesPerfect, lastNotesMissed, lastMaxCombo, lastAccuracy, lastFirstDifficulty, lastLastDifficulty, lastBeginner, lastMods[0], lastMods[1], lastMods[2], lastFails, lastAbandoned, lastQuit, lastSelected, lastPaid, income, lastTimeStamp, GlobalVars.instance.inputOffset, GlobalVars.instance.userOffset, lastMultiStatus, string.Empty);
        lastSaveData = hssb.ToString();
    }

    /// <summary>
    /// Posts the score, then reloads the player's song data so that the new totals reach the UI.
    /// </summary>
    public virtual IEnumerator SaveAndUpdateGamescore(string highscore_url)
    {
        yield return StartCoroutine_Auto(PostScore(highscore_url, false));
        yield return StartCoroutine_Auto(GetUserSongData());
    }

    /// <summary>
    /// Signs and sends a score query when online. fromLog is true for entries resent from the local
    /// log, which carry their own game number. For a fresh game, GAMENO is taken from the "Games"
    /// counter.
    /// </summary>
    public virtual IEnumerator PostScore(string url, bool fromLog)
    {
        if (GlobalVars.online)
        {
            int saltRet = GetSalt();
            GlobalVars.GetMachineID();
            string toHash = string.Empty;
            // Splits the query into key=value pairs and picks out the values that are part of the
            // hash. A key may start the string with "&", which leaves an empty first pair that
            // matches nothing.
            string[] keyValPairs = url.Split(new char[1] { '&' });
            int gameNo = 0;
            float score = 0f;
            float percent = 0f;
            int hit = 0;
            int perfect = 0;
            int miss = 0;
            int maxCombo = 0;
            int difficultyStart = 0;
            int difficultyEnd = 0;
            int fails = 0;
            int pairIndex = 0;
            while (pairIndex < keyValPairs.get_length())
            {
                string[] keyVal = keyValPairs[pairIndex].Split(new char[1] { '=' });
                if (keyVal[0] == "GAMENO")
                {
                    gameNo = int.Parse(keyVal[1]);
                }
                if (keyVal[0] == "SCORE")
                {
                    score = float.Parse(keyVal[1]);
                }
                if (keyVal[0] == "PERCENT")
                {
                    percent = float.Parse(keyVal[1]);
                }
                if (keyVal[0] == "HIT")
                {
                    hit = int.Parse(keyVal[1]);
                }
                if (keyVal[0] == "PERFECT")
                {
                    perfect = int.Parse(keyVal[1]);
                }
                if (keyVal[0] == "MISS")
                {
                    miss = int.Parse(keyVal[1]);
                }
                if (keyVal[0] == "MAXCOMBO")
                {
                    maxCombo = int.Parse(keyVal[1]);
                }
                if (keyVal[0] == "DIFFICULTY_S")
                {
                    difficultyStart = int.Parse(keyVal[1]);
                }
                if (keyVal[0] == "DIFFICULTY_E")
                {
                    difficultyEnd = int.Parse(keyVal[1]);
                }
                if (keyVal[0] == "FAILS")
                {
                    fails = int.Parse(keyVal[1]);
                }
                pairIndex++;
            }
            // Hash input, in order: machine ID, a literal 0, score (F4), percent (F6), hit,
            // perfect, miss, max combo, start and end difficulty, fails, salt, then the secret
            // key. The MD5 of this string is sent as HASH, along with the SALT.
            toHash += GlobalVars.machineID.ToString("F0");
            toHash += 0;
            toHash += score.ToString("F4");
            toHash += percent.ToString("F6");
            toHash += hit.ToString("F0");
            toHash += perfect.ToString("F0");
            toHash += miss.ToString("F0");
            toHash += maxCombo.ToString("F0");
            toHash += difficultyStart.ToString("F0");
            toHash += difficultyEnd.ToString("F0");
            toHash += fails.ToString("F0");
            toHash += saltRet.ToString("F0");
            toHash += HelperMethods.Decrypt(secretKey);
            string newHash = md5functions.Md5Sum(toHash);
            string destgamenoUrl = HelperMethods.Decrypt(addScoreUrl);
            if (!fromLog)
            {
                int highestGameNum = 0;
                if (!SaveData.HasKey("Games"))
                {
                    SaveData.SetInt("Games", 0);
                }
                highestGameNum = SaveData.GetInt("Games", 0);
                // A fresh game takes the current "Games" value as its number; LocalSave then logs
                // it under that same number before incrementing the key.
                destgamenoUrl += "GAMENO=" + highestGameNum.ToString("F0");
            }
            url = destgamenoUrl + url;
            url += "&MACHINETIME=" + DateTime.Now.ToString("yyyy-MM-dd") + "%20" + DateTime.Now.ToString("HH:mm:ss");
            url += "&SALT=" + saltRet.ToString("F0");
            url += "&HASH=" + newHash;
            WWW request = new WWW(url);
            yield return StartCoroutine_Auto(Helpers.ParseWWW(request));
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.Log("comm-postscore: ERROR; There was an error posting the high score: " + request.error);
            }
            else if (fromLog && request.text.ToString().Contains("Duplicate"))
            {
                if (SaveData.HasKey("data-nextGameIDPostAttempt"))
                {
                    SaveData.SetInt("data-nextGameIDPostAttempt", SaveData.GetInt("data-nextGameIDPostAttempt") + 1);
                }
                else
                {
                    SaveData.SetInt("data-nextGameIDPostAttempt", gameNo + 1);
                }
                SaveData.Save();
            }
            request.Dispose();
        }
    }

    /// <summary>
    /// Adds a game to the local log under the current "Games" number, increments that number, and
    /// schedules a LogSync for 5 seconds later.
    /// </summary>
    public virtual void LocalSave(int numGamesSinceStartup, int machineID, int venueID, string version, int playerID, string title, float scoreAmount, float scorePercent, int notesHit, int notesTruePerfected, int notesPerfected, int notesMissed, int maxCombo, float accuracy, float startDifficulty, float endDifficulty, bool beginner, bool pro, bool triple, bool mini, int numFails, bool abandoned, bool quit, bool selected, int paid, int income, DateTime timeStamp, float machineOffset, float userOffset, int multiStatus, string inputs)
    {
        // The counter starts at 0 the first time, so the first logged game is number 0.
        if (!SaveData.HasKey("Games"))
        {
            SaveData.SetInt("Games", 0);
            SaveData.Save();
        }
        LogManager.AddGameEntry(SaveData.GetInt("Games"), numGamesSinceStartup, machineID, venueID, version, playerID, title, scoreAmount, scorePercent, notesHit, notesTruePerfected, notesPerfected, notesMissed, maxCombo, accuracy, startDifficulty, endDifficulty, beginner, pro, triple, mini, numFails, abandoned, quit, selected, paid, income, timeStamp, machineOffset, userOffset, multiStatus, inputs);
        SaveData.SetInt("Games", SaveData.GetInt("Games") + 1);
        SaveData.Save();
        logSyncPending = true;
        StartCoroutine(LogSyncOnDelay(5f));
    }

    /// <summary>
    /// Asks the server for the last game number it holds for this machine and keeps the local post
    /// pointer from running ahead of it. For example, a pointer of 8 with a server reply of 5 is
    /// moved back to 6.
    /// </summary>
    public virtual IEnumerator UpdateNextGameIDToPost()
    {
        if (GlobalVars.online)
        {
            GlobalVars.GetMachineID();
            string gamenoUrl = HelperMethods.Decrypt(addScoreUrl) + "READ=true&MACHINE_ID=" + GlobalVars.machineID;
            WWW gamenoData = new WWW(gamenoUrl);
            yield return StartCoroutine_Auto(Helpers.ParseWWW(gamenoData));
            int lastGameFoundOnline = -1;
            // A reply that is not an integer leaves the pointer unchanged.
            if (int.TryParse(gamenoData.text.ToString(), out lastGameFoundOnline))
            {
                if (SaveData.HasKey("data-nextGameIDPostAttempt"))
                {
                    int lastGameLocalPosted = SaveData.GetInt("data-nextGameIDPostAttempt") - 1;
                    if (lastGameFoundOnline < lastGameLocalPosted)
                    {
                        SaveData.SetInt("data-nextGameIDPostAttempt", lastGameFoundOnline + 1);
                        SaveData.Save();
                    }
                }
                else
                {
                    SaveData.SetInt("data-nextGameIDPostAttempt", lastGameFoundOnline + 1);
                    SaveData.Save();
                }
            }
            gamenoData.Dispose();
        }
    }

    /// <summary>
    /// Uploads at most one logged game per run, and only while online with a sync pending and the
    /// machine idle for at least timeAttract. When the machine is not idle, it tries again in 30
    /// seconds.
    /// </summary>
    public virtual IEnumerator LogSync()
    {
        if (GlobalVars.online && logSyncPending)
        {
            if (GlobalVars.timeInactive >= GlobalVars.instance.timeAttract)
            {
                // Both values are the last game numbers: the server side comes from the post
                // pointer minus one (0 when it is not set), and the local side from "Games" minus
                // one.
                int lastGameFoundOnline = (!SaveData.HasKey("data-nextGameIDPostAttempt")) ? 0 : (SaveData.GetInt("data-nextGameIDPostAttempt") - 1);
                int lastGameFoundLocal = SaveData.GetInt("Games") - 1;
                if (lastGameFoundOnline == lastGameFoundLocal)
                {
                    Debug.Log("Communications | LogSync | Records are equal, updating and quiting sync.");
                    if (SaveData.HasKey("data-nextGameIDPostAttempt"))
                    {
                        SaveData.SetInt("data-nextGameIDPostAttempt", lastGameFoundLocal + 1);
                        SaveData.Save();
                    }
                    logSyncPending = false;
                }
                else if (lastGameFoundOnline > lastGameFoundLocal)
                {
                    Debug.Log("Communications | LogSync | RARE ERROR; online has more records than local. Updating local game #.");
                    // The local counter jumps past the server's count so that new games do not
                    // reuse numbers the server already has.
                    SaveData.SetInt("Games", lastGameFoundOnline + 1);
                    SaveData.Save();
                }
                else if (SaveData.HasKey("data-nextGameIDPostAttempt") && SaveData.GetInt("data-nextGameIDPostAttempt") > lastGameFoundLocal + 1)
                {
                    Debug.Log("Communications | LogSync | RARE ERROR; next post attempt # is greater than the total # of games. Updating local game # and clearing log.");
                    SaveData.SetInt("Games", lastGameFoundOnline + 1);
                    SaveData.Save();
                }
                else
                {
                    // Example: a pointer of 6 and a "Games" value of 9 post entry 6. If the
                    // pointer names no logged entry, the oldest logged entry is used instead.
                    Dictionary<int, LogManager.GameEntry> allGameEntriesByGameNum = LogManager.GetGameEntriesByGameNum();
                    List<int> allKeys = allGameEntriesByGameNum.Keys.ToList();
                    allKeys.Sort();
                    int firstLocalGameID = allKeys[0];
                    int nextLocalGameIDToPost = ((!SaveData.HasKey("data-nextGameIDPostAttempt")) ? firstLocalGameID : SaveData.GetInt("data-nextGameIDPostAttempt"));
                    if (!allGameEntriesByGameNum.ContainsKey(nextLocalGameIDToPost))
                    {
                        nextLocalGameIDToPost = firstLocalGameID;
                    }
                    SaveData.SetInt("data-nextGameIDPostAttempt", nextLocalGameIDToPost);
                    SaveData.Save();
                    LogManager.GameEntry uploadEntry = allGameEntriesByGameNum[nextLocalGameIDToPost];
                    yield return StartCoroutine_Auto(PostScore(uploadEntry.ToRequestString(), true));
                    // Schedules the next pass while the local side is still ahead; the pointer
                    // moves only when PostScore gets a Duplicate reply.
                    if (lastGameFoundOnline < lastGameFoundLocal)
                    {
                        StartCoroutine(LogSyncOnDelay(5f));
                    }
                }
                yield break;
            }
            StartCoroutine(LogSyncOnDelay(30f));
        }
    }

    public virtual IEnumerator LogSyncOnDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        StartCoroutine(LogSync());
    }

    /// <summary>
    /// Unity's integer Random.Range excludes the upper bound, so the salt is between 0 and 999998.
    /// </summary>
    public virtual int GetSalt()
    {
        return UnityEngine.Random.Range(0, 999999);
    }

    /// <summary>
    /// Turns a flag into 1 or 0 for the query string.
    /// </summary>
    public virtual int BoolToInt(bool query)
    {
        return (!query) ? 0 : 1;
    }

    public virtual void Main()
    {
    }
}

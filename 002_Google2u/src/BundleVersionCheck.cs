/*
 * Asks the server for the latest bundle version once, on the title scene, and offers static checks
 * that compare it with the version set in the inspector. Start launches CheckVersion, which fills
 * onlineBundleVersion; until then Ready and UpToDate return false. On a timeout, an error or a
 * reply containing "failure", the online version falls back to the local one, so UpToDate then
 * reports true and serverContactSuccess is false. Every static accessor reads the single instance
 * stored by the latest Awake.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BundleVersionCheck : MonoBehaviour {
    private static BundleVersionCheck instance;

    [SerializeField] private TextMeshProUGUI versionField;
    [SerializeField] private string versionFormat = "VERSION {0}";

    [SerializeField] private string localBundleVersion = string.Empty;
    [SerializeField] private float versionCheckTimeout = 5f;

    private string onlineBundleVersion = string.Empty;

    private string checkVersionURL = "https://game-server.example/neonfm/access/unsecure/check_latest_version.php?";
    // possibly use this as well in the PHP get request we place to check DB for version of each platfrom's music shop
    private string platformParam = "PLATFORM=";

    /// <summary>
    /// Static, so it keeps its last result across scenes; it is false until a check succeeds.
    /// </summary>
    public static bool serverContactSuccess; // flag for making sure client has an active server connection to fetch songs

    private void Awake() {
        instance = this;
    }

    private void Start() {
        if(SceneManager.GetActiveScene().buildIndex == HelperConsts.TITLE_SCENE) {
            StartCoroutine(CheckVersion());
        }
    }

    private void OnDestroy() {
        // Only the current instance clears the static reference, so destroying an older object
        // does not wipe one set by a later Awake.
        if(instance == this) {
            instance = null;
            StopAllCoroutines();
        }
    }

    private IEnumerator CheckVersion() {
        string l_platformString = "ANDROID";
        string l_url = checkVersionURL + platformParam + l_platformString;

        WWW l_getCurrentVersionRequest = new WWW(l_url);
        // The request always gets the full timeout before it is examined, even if it finishes
        // sooner; an unfinished request counts as a failure.
        yield return new WaitForSeconds(versionCheckTimeout);
        if(!l_getCurrentVersionRequest.isDone || !string.IsNullOrEmpty(l_getCurrentVersionRequest.error) || l_getCurrentVersionRequest.text.Contains("failure")) {
            if(l_getCurrentVersionRequest.isDone && !string.IsNullOrEmpty(l_getCurrentVersionRequest.error)) {
                Debug.LogError(l_getCurrentVersionRequest.error);
            }
            instance.onlineBundleVersion = instance.localBundleVersion;

            serverContactSuccess = false;
        } else {
            instance.onlineBundleVersion = l_getCurrentVersionRequest.text;

            serverContactSuccess = true;
        }

        l_getCurrentVersionRequest.Dispose();
    }

    public static bool Ready() {
        // Empty until CheckVersion ends; if localBundleVersion is also empty and the server fails,
        // this stays false.
        return instance != null && !string.IsNullOrEmpty(instance.onlineBundleVersion);
    }

    public static bool UpToDate() {
        if(Ready()) {
            if(instance.localBundleVersion == instance.onlineBundleVersion) {
                return true;
            }

            // Versions are compared part by part, so "1.2.10" is older than "1.3.0".
            return CompareVersions(instance.localBundleVersion, instance.onlineBundleVersion) >= 0;
        }

        return false;
    }

    public static int GetVersionCode(string versionString) {
        // Dots are removed before parsing, so "1.2.10" gives 1210.
        versionString = versionString.Trim().Replace(".", string.Empty);
        // Text that is not all digits, such as a failure reply from the server, gives -1.
        int output;
        if(!int.TryParse(versionString, out output)) {
            output = -1;
        }
        return output;
    }

    /// <summary>
    /// Missing or non-numeric parts count as 0, so "1.2" against "1.2.0" gives 0, and "1.3.0"
    /// against "1.2.10" stops at the second part (3 against 2) and returns 1.
    /// </summary>
    private static int CompareVersions(string a, string b) {
        string[] aParts = a.Trim().Split('.');
        string[] bParts = b.Trim().Split('.');
        int count = Mathf.Max(aParts.Length, bParts.Length);
        for(int i = 0; i < count; i++) {
            int aValue = 0;
            int bValue = 0;
            if(i < aParts.Length) {
                int.TryParse(aParts[i], out aValue);
            }
            if(i < bParts.Length) {
                int.TryParse(bParts[i], out bValue);
            }
            if(aValue != bValue) {
                return aValue.CompareTo(bValue);
            }
        }
        return 0;
    }

    public static string GetLocalVersion() {
        // Unlike the other accessors, this reads instance without going through Ready.
        return instance.localBundleVersion;
    }

    public static string GetOnlineVersion() {
        return Ready() ? instance.onlineBundleVersion : string.Empty;
    }
}

using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Fetches the newest content version from the server on the title scene and compares it with the
/// version set in the inspector.
/// </summary>
public class BundleVersionCheck : MonoBehaviour {
    private static BundleVersionCheck instance;

    [SerializeField] private TextMeshProUGUI versionField;
    [SerializeField] private string versionFormat = "VERSION {0}";

    [SerializeField] private string localBundleVersion = string.Empty;
    [SerializeField] private float versionCheckTimeout = 5f;

    /// <summary>
    /// Static caches: once parsed, the codes are never recomputed, even if the version strings
    /// change later.
    /// </summary>
    private static int localBundleVersionCode = -1;
    private static int onlineBundleVersionCode = -1;

    private string onlineBundleVersion = string.Empty;

    private string checkVersionURL = "https://game-server.example/neonfm/access/unsecure/check_latest_version.php?";
    // possibly use this as well in the PHP get request we place to check DB for version of each platfrom's music shop
    private string platformParam = "PLATFORM=";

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
        if(instance == this) {
            instance = null;
            StopAllCoroutines();
        }
    }

    private IEnumerator CheckVersion() {
        string l_platformString = "ANDROID";
        string l_url = checkVersionURL + platformParam + l_platformString;

        WWW l_getCurrentVersionRequest = new WWW(l_url);
        // This is a fixed wait, not a timeout: the check always takes versionCheckTimeout seconds,
        // and an unfinished request counts as failed.
        yield return new WaitForSeconds(versionCheckTimeout);
        if(!l_getCurrentVersionRequest.isDone || !string.IsNullOrEmpty(l_getCurrentVersionRequest.error) || l_getCurrentVersionRequest.text.Contains("failure")) {
            if(l_getCurrentVersionRequest.isDone && !string.IsNullOrEmpty(l_getCurrentVersionRequest.error)) {
                Debug.LogError(l_getCurrentVersionRequest.error);
            }
            // When the server cannot be reached, the local version is treated as the online one,
            // so UpToDate reports true.
            instance.onlineBundleVersion = instance.localBundleVersion;

            serverContactSuccess = false;
        } else {
            instance.onlineBundleVersion = l_getCurrentVersionRequest.text;

            serverContactSuccess = true;
        }

        l_getCurrentVersionRequest.Dispose();
    }

    public static bool Ready() {
        return instance != null && !string.IsNullOrEmpty(instance.onlineBundleVersion);
    }

    public static bool UpToDate() {
        if(Ready()) {
            if(instance.localBundleVersion == instance.onlineBundleVersion) {
                return true;
            }

            if(localBundleVersionCode == -1) {
                localBundleVersionCode = GetVersionCode(instance.localBundleVersion);
            }
            if(onlineBundleVersionCode == -1) {
                onlineBundleVersionCode = GetVersionCode(instance.onlineBundleVersion);
            }

            // Dots are removed and the digits compared as one number, e.g. "1.2.10" gives 1210 and
            // "1.3.0" gives 130, so versions whose parts have different widths can compare out of
            // order.
            return localBundleVersionCode >= onlineBundleVersionCode;
        }

        return false;
    }

    public static int GetVersionCode(string versionString) {
        versionString = versionString.Replace(".", string.Empty);
        // int.Parse throws on any text that is not all digits, including a failure reply or
        // whitespace from the server.
        int output = int.Parse(versionString);
        return output;
    }

    public static string GetLocalVersion() {
        return instance.localBundleVersion;
    }

    public static string GetOnlineVersion() {
        return Ready() ? instance.onlineBundleVersion : string.Empty;
    }
}

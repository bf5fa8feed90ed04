using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The loading screen between song select and gameplay: the song's banner and texts, three
/// progress bars (download, decompression, notes) and an error text that waits for a tap. The
/// static methods act on the screen of the scene, and do nothing when there is none.
/// </summary>
[System.Serializable]
public class LoadingScreenController : MonoBehaviour {
	public static LoadingScreenController instance;

	public RawImage banner;
	public TextMeshProUGUI artistText;
	public TextMeshProUGUI titleText;
	public TextMeshProUGUI bioText;
	public TextMeshProUGUI errorText;
	public Image downloadBar;
	public Image decompressBar;
	public Image noteBar;
	// The strips kept free for the mobile menu, at the top or at the bottom of the screen.
	public GameObject menuSpaceTop;
	public GameObject menuSpaceBottom;

	private bool inputRecieved;

	public virtual void Awake() {
		instance = this;
	}

	public static void ShowScreen() {
		if (instance == null) return;
		instance.inputRecieved = false;
		if (instance.errorText != null) instance.errorText.gameObject.SetActive(false);
		instance.gameObject.SetActive(true);
	}

	public static void HideScreen() {
		if (instance == null) return;
		instance.gameObject.SetActive(false);
	}

	public static void SetScreenInfo(Texture2D bannerTexture, string artist, string title, string bio, bool menuAtTop, string error) {
		if (instance == null) return;
		if (instance.banner != null) instance.banner.texture = bannerTexture;
		if (instance.artistText != null) instance.artistText.text = artist;
		if (instance.titleText != null) instance.titleText.text = title;
		if (instance.bioText != null) instance.bioText.text = bio;
		if (instance.errorText != null) instance.errorText.text = error;
		if (instance.menuSpaceTop != null) instance.menuSpaceTop.SetActive(menuAtTop);
		if (instance.menuSpaceBottom != null) instance.menuSpaceBottom.SetActive(!menuAtTop);
		SetScreenDownloadBarProgress(0);
		SetScreenDecompressBarProgress(0);
		SetScreenNoteBarProgress(0);
	}

	public static void SetScreenDownloadBarProgress(float progress) {
		if (instance != null && instance.downloadBar != null) instance.downloadBar.fillAmount = Mathf.Clamp01(progress);
	}

	public static void SetScreenDecompressBarProgress(float progress) {
		if (instance != null && instance.decompressBar != null) instance.decompressBar.fillAmount = Mathf.Clamp01(progress);
	}

	public static void SetScreenNoteBarProgress(float progress) {
		if (instance != null && instance.noteBar != null) instance.noteBar.fillAmount = Mathf.Clamp01(progress);
	}

	public virtual void ShowErrorText() {
		if (errorText != null) errorText.gameObject.SetActive(true);
	}

	/// <summary>
	/// True once the player has tapped (or pressed a key) while the error text was shown, or the
	/// screen was cancelled.
	/// </summary>
	public virtual bool GetInputRecieved() {
		return inputRecieved;
	}

	public virtual void ForceCancelLoadingScreen() {
		inputRecieved = true;
		gameObject.SetActive(false);
	}

	public virtual void Update() {
		if (errorText != null && errorText.gameObject.activeSelf && (Input.anyKeyDown || Input.GetMouseButtonDown(0)))
			inputRecieved = true;
	}
}

/*
 * Switches the mobile UI between a menu-at-top and a menu-at-bottom layout, and picks the arcade
 * or mobile asset set. Awake snapshots each managed RectTransform's starting top and bottom y
 * offsets. Every later layout is rebuilt from those snapshots rather than from the current
 * offsets, so Awake must run before SetMenuTop or SetMenuBottom. The static instance and menuAtTop
 * are shared with other scripts. ForceCheckViewports adjusts matching aspect-ratio cameras to suit
 * the chosen orientation.
 */
using UnityEngine;

[System.Serializable]
public class Software : MonoBehaviour
{
	/// <summary>
	/// Singleton set in Awake; if several exist, the last one to wake wins.
	/// </summary>
	[System.NonSerialized]
	public static Software instance;
	[System.NonSerialized]
	public static bool menuAtTop;

	public RectTransform menuRect;

	public RectTransform mobileLoginButton;
	public RectTransform mobileCoinsButton;
	public RectTransform mobileAccountButton;
	public RectTransform mobileCancelButton;
	public RectTransform mobileSettingsButton;
	public RectTransform mobilePauseButton;
	public RectTransform mobilePauseText;
	/// <summary>
	/// Original anchoredPosition of the pause text; only its y is used, and SetMenuBottom negates
	/// it.
	/// </summary>
	Vector2 mobilePauseTextInitial;

	public Rect topViewport;
	public Rect bottomViewport;

	public float arcadeMenuOffset;





	/// <summary>
	/// Snapshots filled in Awake: x is the rect's original offsetMax.y and y its original
	/// offsetMin.y.
	/// </summary>
	Vector2 arcadeMenuWindowInitial;
	Vector2 mobileMenuInitial;
	Vector2 mobileLoginWindowInitial;
	Vector2 mobileLogoutWindowInitial;
	Vector2 mobilePurchaseWindowInitial;
	Vector2 mobileSongPacksWindowInitial;
	Vector2 mobileLoginButtonInitial;
	Vector2 mobileCoinsButtonInitial;
	Vector2 mobileAccountButtonInitial;
	Vector2 mobileCancelButtonInitial;
	Vector2 mobileSettingsButtonInitial;
	Vector2 mobilePauseButtonInitial;

	public GameObject arcadeAssets;
	public GameObject mobileAssets;

	public virtual void Awake()
	{
		instance = this;
		
		// Snapshots must be taken before SetMenuTop below overwrites the offsets;
		// GlobalVars.instance must already exist here, or these reads throw.
		arcadeMenuWindowInitial.x = GlobalVars.instance.arcadeMenuWindow.offsetMax.y;
		arcadeMenuWindowInitial.y = GlobalVars.instance.arcadeMenuWindow.offsetMin.y;
		mobileMenuInitial.x = menuRect.offsetMax.y;
		mobileMenuInitial.y = menuRect.offsetMin.y;
		mobileLoginWindowInitial.x = GlobalVars.instance.mobileLoginWindow.offsetMax.y;
		mobileLoginWindowInitial.y = GlobalVars.instance.mobileLoginWindow.offsetMin.y;
		mobileLogoutWindowInitial.x = GlobalVars.instance.mobileLogoutWindow.offsetMax.y;
		mobileLogoutWindowInitial.y = GlobalVars.instance.mobileLogoutWindow.offsetMin.y;
		mobilePurchaseWindowInitial.x = GlobalVars.instance.mobilePurchaseWindow.offsetMax.y;
		mobilePurchaseWindowInitial.y = GlobalVars.instance.mobilePurchaseWindow.offsetMin.y;
		mobileSongPacksWindowInitial.x = GlobalVars.instance.mobileSongPacksWindow.offsetMax.y;
		mobileSongPacksWindowInitial.y = GlobalVars.instance.mobileSongPacksWindow.offsetMin.y;
		mobileLoginButtonInitial.x = mobileLoginButton.offsetMax.y;
		mobileLoginButtonInitial.y = mobileLoginButton.offsetMin.y;
		mobileCoinsButtonInitial.x = mobileCoinsButton.offsetMax.y;
		mobileCoinsButtonInitial.y = mobileCoinsButton.offsetMin.y;
		mobileAccountButtonInitial.x = mobileAccountButton.offsetMax.y;
		mobileAccountButtonInitial.y = mobileAccountButton.offsetMin.y;
		mobileCancelButtonInitial.x = mobileCancelButton.offsetMax.y;
		mobileCancelButtonInitial.y = mobileCancelButton.offsetMin.y;
		mobileSettingsButtonInitial.x = mobileSettingsButton.offsetMax.y;
		mobileSettingsButtonInitial.y = mobileSettingsButton.offsetMin.y;
		mobilePauseButtonInitial.x = mobilePauseButton.offsetMax.y;
		mobilePauseButtonInitial.y = mobilePauseButton.offsetMin.y;
		mobilePauseTextInitial.x = mobilePauseText.anchoredPosition.x;
		mobilePauseTextInitial.y = mobilePauseText.anchoredPosition.y;



		// Applies the top layout once so the rects start in a known state; Start may then switch
		// to the bottom one.
		SetMenuTop();



		GlobalVars.usbEnabled = false;
		ForceCheckViewports();
	}

	/// <summary>
	/// Re-applies the layout from the current GlobalVars settings, then rechecks cameras, since the
	/// layout may have changed.
	/// </summary>
	public virtual void Start()
	{
		SetupMobileUI();
		ForceCheckViewports();
	}

	/// <summary>
	/// A scene load can bring in new SetCameraToAspectRatio objects, so they are scanned again.
	/// </summary>
	public virtual void OnLevelWasLoaded()
	{
		ForceCheckViewports();
	}

	public virtual void ForceCheckViewports()
	{
		// Scans the active SetCameraToAspectRatio objects; only those whose heightOffsetControl is
		// exactly -0.1 are adjusted.
		SetCameraToAspectRatio[] cameras = (SetCameraToAspectRatio[])Object.FindObjectsOfType(typeof(SetCameraToAspectRatio));
		for (int i = 0; i < cameras.Length; i++)
		{
			if (cameras[i].heightOffsetControl == -0.1f)
			{
				// Becomes 0.1 only for an inverted screen without the on-screen controller, the
				// same case that puts the menu at the bottom; otherwise 0.
				cameras[i].yOffsetControl = ((!GlobalVars.inverseScreen || GlobalVars.instance.onScreenController) ? 0 : 0.1f);
				cameras[i].SetCameraAspectRatio();
			}
		}
	}

	public virtual void SetupMobileUI()
	{
		// Menu goes to the bottom only for an inverted screen without the on-screen controller.
		if (GlobalVars.inverseScreen && !GlobalVars.instance.onScreenController)
		{
			SetMenuBottom();
		}
		else
		{
			SetMenuTop();
		}

		arcadeAssets.SetActive(false);
		mobileAssets.SetActive(true);

		if (GlobalVars.instance != null)
		{
			GlobalVars.instance.multiGameCount = 1;
		}
	}

	/// <summary>
	/// Arcade mode always uses the bottom layout and swaps the asset sets the other way round.
	/// </summary>
	public virtual void SetupArcadeUI()
	{
		SetMenuBottom();


		arcadeAssets.SetActive(true);
		mobileAssets.SetActive(false);
	}

	public virtual void SetMenuTop()
	{
		Software software;
		software = this;

		menuAtTop = true;

		software.SetRectYOffsets(menuRect, mobileMenuInitial, menuAtTop);



		GlobalVars.instance.neonLogoBottom.SetActive(false);



		// SongSelect and RenderOptions may be absent from a scene, so their camera offsets are set
		// only when present; the top layout uses -4 and -3.5 here, against 1.7 and 1.5 at the
		// bottom.
		if (SongSelect.instance != null)
		{
			SongSelect.instance.mainCamOffset.offset.y = -4f;
			SongSelect.instance.guiCamOffset.offset.y = -3.5f;
		}



		if (RenderOptions.instance != null)
		{
			RenderOptions.instance.guiCamOffset.offset.y = -0.091f;
			RenderOptions.instance.backgroundTop.SetActive(false);
		}



		software.SetRectYOffsets(GlobalVars.instance.mobileLoginWindow, mobileLoginWindowInitial, menuAtTop);
		software.SetRectYOffsets(GlobalVars.instance.mobileLogoutWindow, mobileLogoutWindowInitial, menuAtTop);
		software.SetRectYOffsets(GlobalVars.instance.mobilePurchaseWindow, mobilePurchaseWindowInitial, menuAtTop);
		software.SetRectYOffsets(GlobalVars.instance.mobileSongPacksWindow, mobileSongPacksWindowInitial, menuAtTop);
		// Rects passed true use the inverse rule in SetRectYOffsets; with menuTop true both rules
		// just restore the snapshot, so the flag only matters at the bottom.
		software.SetRectYOffsets(mobileLoginButton, mobileLoginButtonInitial, menuAtTop, true);
		software.SetRectYOffsets(mobileCoinsButton, mobileCoinsButtonInitial, menuAtTop);
		software.SetRectYOffsets(mobileAccountButton, mobileAccountButtonInitial, menuAtTop, true);
		software.SetRectYOffsets(mobileCancelButton, mobileCancelButtonInitial, menuAtTop, true);
		software.SetRectYOffsets(mobileSettingsButton, mobileSettingsButtonInitial, menuAtTop, true);

		// The pause button is placed by hand; at the top it gets its original offsets back, and
		// the pause text its original y.
		Vector2 pauseMax = mobilePauseButton.offsetMax;
		pauseMax.y = !menuAtTop ? -mobilePauseButtonInitial.x : mobilePauseButtonInitial.x;
		mobilePauseButton.offsetMax = pauseMax;
		Vector2 pauseMin = mobilePauseButton.offsetMin;
		pauseMin.y = !menuAtTop ? -mobilePauseButtonInitial.y : mobilePauseButtonInitial.y;
		mobilePauseButton.offsetMin = pauseMin;
		Vector2 pauseTextPos = mobilePauseText.anchoredPosition;
		pauseTextPos.y = mobilePauseTextInitial.y;
		mobilePauseText.anchoredPosition = pauseTextPos;
	}

	/// <summary>
	/// Overload without the inverse flag, so the plain mirroring rule applies.
	/// </summary>
	void SetRectYOffsets(RectTransform uiRect, Vector2 newPos, bool menuTop)
	{
		Software software;
		software = this;

		software.SetRectYOffsets(uiRect, newPos, menuTop, false);
	}

	/// <summary>
	/// Writes new y offsets from a snapshot and leaves x offsets as read. At the top both branches
	/// restore the snapshot. At the bottom the plain branch negates both edges, so a snapshot of
	/// (-10, -60) gives top 10 and bottom 60. The inverse branch sets top to -0.5*x and bottom to y
	/// - 1.5*x, so (-10, -60) gives 5 and -45: the height stays 50 and the rect shifts by -1.5*x.
	/// </summary>
	void SetRectYOffsets(RectTransform uiRect, Vector2 newPos, bool menuTop, bool requiresInverse)
	{
		Vector2 offsetMax = uiRect.offsetMax;
		Vector2 offsetMin = uiRect.offsetMin;
		if (requiresInverse)
		{
			offsetMax.y = !menuTop ? -0.5f * newPos.x : newPos.x;
			uiRect.offsetMax = offsetMax;
			offsetMin = uiRect.offsetMin;
			offsetMin.y = !menuTop ? newPos.y + (newPos.x * -1.5f) : newPos.y;
			uiRect.offsetMin = offsetMin;
		}
		else
		{
			offsetMax.y = !menuTop ? -newPos.x : newPos.x;
			uiRect.offsetMax = offsetMax;
			offsetMin = uiRect.offsetMin;
			offsetMin.y = !menuTop ? -newPos.y : newPos.y;
			uiRect.offsetMin = offsetMin;
		}
	}

	public virtual void SetMenuBottom()
	{
		Software software;
		software = this;

		menuAtTop = false;



		// Shows the bottom neon logo and, further down, RenderOptions' top background, the reverse
		// of SetMenuTop.
		GlobalVars.instance.neonLogoBottom.SetActive(true);



		software.SetRectYOffsets(menuRect, mobileMenuInitial, menuAtTop);



		if (SongSelect.instance != null)
		{
			SongSelect.instance.guiCamOffset.offset.y = 1.5f;
			SongSelect.instance.mainCamOffset.offset.y = 1.7f;
		}

		if (RenderOptions.instance != null)
		{
			RenderOptions.instance.guiCamOffset.offset.y = 0;
			RenderOptions.instance.backgroundTop.SetActive(true);
		}

		// Login and logout windows take the inverse rule here, so they keep their height and shift
		// instead of mirroring; in SetMenuTop the flag would make no difference.
		software.SetRectYOffsets(GlobalVars.instance.mobileLoginWindow, mobileLoginWindowInitial, menuAtTop, true);
		software.SetRectYOffsets(GlobalVars.instance.mobileLogoutWindow, mobileLogoutWindowInitial, menuAtTop, true);
		software.SetRectYOffsets(GlobalVars.instance.mobilePurchaseWindow, mobilePurchaseWindowInitial, menuAtTop);
		software.SetRectYOffsets(GlobalVars.instance.mobileSongPacksWindow, mobileSongPacksWindowInitial, menuAtTop);
		software.SetRectYOffsets(mobileLoginButton, mobileLoginButtonInitial, menuAtTop, true);
		software.SetRectYOffsets(mobileCoinsButton, mobileCoinsButtonInitial, menuAtTop);
		software.SetRectYOffsets(mobileAccountButton, mobileAccountButtonInitial, menuAtTop, true);
		software.SetRectYOffsets(mobileCancelButton, mobileCancelButtonInitial, menuAtTop, true);
		software.SetRectYOffsets(mobileSettingsButton, mobileSettingsButtonInitial, menuAtTop, true);

		Vector2 pauseMax = mobilePauseButton.offsetMax;
		// The pause button is raised 35 units from its original offsets instead of being mirrored,
		// and the pause text's y is negated, so an original y of 20 becomes -20.
		pauseMax.y = mobilePauseButtonInitial.x + 35f;
		mobilePauseButton.offsetMax = pauseMax;
		Vector2 pauseMin = mobilePauseButton.offsetMin;
		pauseMin.y = mobilePauseButtonInitial.y + 35f;
		mobilePauseButton.offsetMin = pauseMin;
		Vector2 pauseTextPos = mobilePauseText.anchoredPosition;
		pauseTextPos.y = -mobilePauseTextInitial.y;
		mobilePauseText.anchoredPosition = pauseTextPos;
	}
}

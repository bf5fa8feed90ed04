/*
 * Shows a back camera's live feed on a UI RawImage and passes the feed to a barcode decoder that
 * looks only for QR codes. Decoded URLs that start with an allowed prefix are opened. Start checks
 * for a back-facing camera and then starts the WebCamTexture and the decoding coroutine; if there
 * is no such camera, it leaves the screen instead. Each frame, Update corrects the image's
 * rotation, aspect and mirroring, polls the decoder's latest result and checks for Escape. One
 * three-value state drives the message window, the target colour and the mascot objects together
 * through SetDisplays, and OnDestroy stops decoding and releases the camera texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Assertions;

using CielaSpike.Unity.Barcode;
using TMPro;

public class QRArcadeScanner : MonoBehaviour
{
	[SerializeField]
	private RectTransform screenParent;

	[SerializeField]
	private AspectRatioFitter imageFitter;

	[SerializeField]
	private RawImage screen;

	[SerializeField]
	private RectTransform messageWindow;

	[SerializeField]
	private TextMeshProUGUI message;

	public Image targetImage;
	public Color targetImageColorDefault;
	public Color targetImageColorSuccess;
	public Color targetImageColorError;

	public GameObject waifuTakepicture;
	public GameObject waifuError;
	public GameObject waifuSuccess;

	private WebCamDevice camera;
	private WebCamTexture cameraFeed;
	private WebCamDecoder decoder;

	private Transform imageTrans;
	private Quaternion baseRotation;

	/// <summary>
	/// Holds the running hide timer so that a new state can cancel the old timer before it fires.
	/// </summary>
	private Coroutine autoHide = null;

	private Rect defaultRect = new Rect(0, 0, 1, 1);
	/// <summary>
	/// A y of 1 with a height of -1 samples the texture upside down, which undoes a feed that
	/// reports vertical mirroring.
	/// </summary>
	private Rect fixedRect = new Rect(0, 1, 1, -1);

	private Vector3 defaultScale = new Vector3(1, 1, 1);
	/// <summary>
	/// A negative x flips the feed horizontally. It is used when the selected camera faces the
	/// front.
	/// </summary>
	private Vector3 fixedScale = new Vector3(-1, 1, 1);

	/// <summary>
	/// Holds the text of the last decoded code so the same result is handled once and not on every
	/// frame. It is never cleared, so scanning the same code twice in a row triggers only the first
	/// time.
	/// </summary>
	private string lastURL = string.Empty;

	private bool waifusEnabled = true;

	private enum ScannerState { Scanning, Success, Error }


	private void Start()
	{
		if (HasValidCamera())
		{
			imageTrans = screen.transform;
			baseRotation = screen.transform.rotation;

			camera = FindCamera();

			cameraFeed = StartCamera(camera, screen);

			decoder = GetComponent<WebCamDecoder>();
			decoder.Options = new DecodeOptions
			{
				AutoRotate = false,
				TryHarder = true,
				TryInverted = false,
				PossibleTypes = new[] {
								   BarcodeType.QR_CODE
							   }
			};

			StartCoroutine(decoder.StartDecoding(cameraFeed));

			// The option defaults to 1, so mascots are shown unless the saved value is something
			// else.
			waifusEnabled = (SaveData.GetInt("options-game-showmascots", 1) == 1);
			SetDisplays(ScannerState.Scanning);
		}
		else
		{
			ExitScreen();
		}
	}

	/// <summary>
	/// Returns true as soon as any device is not front-facing. With no devices at all, it returns
	/// false.
	/// </summary>
	public static bool HasValidCamera()
	{
		WebCamDevice[] devices = WebCamTexture.devices;

		bool hasBackCamera = false;
		for (int i = 0; i < devices.Length; i++)
		{
			if (!devices[i].isFrontFacing)
			{
				hasBackCamera = true;
			}
		}

		return hasBackCamera;
	}

	/// <summary>
	/// Keeps the last non-front-facing device in the list. If there is none, it returns a default
	/// struct, which is why Start calls it only after HasValidCamera succeeds.
	/// </summary>
	private WebCamDevice FindCamera()
	{
		WebCamDevice[] devices = WebCamTexture.devices;
		WebCamDevice camera = new WebCamDevice();

		for (int i = 0; i < devices.Length; i++)
		{
			if (!devices[i].isFrontFacing)
			{
				camera = devices[i];
			}
		}

		return camera;
	}

	/// <summary>
	/// Returns null without starting anything when screen is null. The 60 fps value is only
	/// requested from the device.
	/// </summary>
	private WebCamTexture StartCamera(WebCamDevice device, RawImage screen)
	{
		WebCamTexture texture = null;

		if (screen != null)
		{
			texture = new WebCamTexture(device.name);
			texture.requestedFPS = 60f;
			texture.filterMode = FilterMode.Trilinear;
			texture.Play();

			screen.texture = texture;
			screen.material.mainTexture = texture;
		}

		return texture;
	}

	private void OnDestroy()
	{
		if (decoder != null)
		{
			decoder.StopDecoding();
		}

		if (cameraFeed != null)
		{
			cameraFeed.Stop();
			Destroy(cameraFeed);
			cameraFeed = null;
		}

		StopAllCoroutines();
	}

	public void ExitScreen()
	{
		SceneManager.LoadScene(5);
		SceneManager.LoadScene(0);
	}

	private void SetMessage(ScannerState newState, float autoHideAfter = 10f)
	{
		// The window is visible only in the Error state, so setting Scanning or Success hides it.
		messageWindow.gameObject.SetActive(newState == ScannerState.Error);

		// restart the auto-hide timer
		if (autoHide != null)
		{
			StopCoroutine(autoHide);
			autoHide = null;
		}

		// A timer starts only while the window is shown, and the default delay is 10 seconds.
		if (messageWindow.gameObject.activeSelf)
		{
			autoHide = StartCoroutine(AutoHideMessage(autoHideAfter));
		}
	}

	private void SetDisplays(ScannerState newState)
	{
		// set message/window visibility
		SetMessage(newState, 10);

		// set target iamge color
		SetTargetImageColor(newState);

		// set mascot state
		SetWaifuState(newState);
	}

	private IEnumerator AutoHideMessage(float delay)
	{
		yield return new WaitForSeconds(delay);

		// When the timer ends, it resets every display to Scanning, which also hides the window.
		SetDisplays(ScannerState.Scanning);
	}

	private bool IsValidURL(string url)
	{
		return (url.StartsWith("https://gameportal.example") || url.StartsWith("https://studio.example"));
	}

	private bool IsURL(string url)
	{
		return (url.StartsWith("https://") || url.StartsWith("http://") || url.StartsWith("www."));
	}

	/// <summary>
	/// Runs when the app pauses and when it resumes; only a resume, where pauseStatus is false,
	/// resets the displays to Scanning.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus)
		{
			SetDisplays(ScannerState.Scanning);
		}
	}

	private void UpdateCamera()
	{
		if (cameraFeed != null && screen != null)
		{
			// Sizes under 100 pixels are treated as a feed that has not started yet, so rotation
			// and aspect ratio are not taken from a placeholder size.
			if (cameraFeed.width < 100)
			{
				// camera is still initializing?
				return;
			}

			// update image rotation angle
			Vector3 angle = Vector3.zero;
			// Negating the reported angle counter-rotates the image so it appears upright.
			angle.z = -cameraFeed.videoRotationAngle;
			screen.rectTransform.localEulerAngles = angle;

			// update aspect ratio (nb: this can change when WebCamTexture is swapped between front and back cams)
			float aspectRatio = (float)cameraFeed.width / (float)cameraFeed.height;
			imageFitter.aspectRatio = aspectRatio;

			// update uv rect
			screen.uvRect = (cameraFeed.videoVerticallyMirrored) ? fixedRect : defaultRect;

			// update scale
			screenParent.localScale = (camera.isFrontFacing) ? fixedScale : defaultScale;
		}
	}

	private void SetWaifuState(ScannerState newState)
	{
		waifuTakepicture.SetActive(newState == ScannerState.Scanning && waifusEnabled);
		waifuError.SetActive(newState == ScannerState.Error && waifusEnabled);
		waifuSuccess.SetActive(newState == ScannerState.Success && waifusEnabled);
	}

	private void SetTargetImageColor(ScannerState newState)
	{
		switch (newState)
		{
			case ScannerState.Scanning:
				targetImage.color = targetImageColorDefault;
				break;
			case ScannerState.Error:
				targetImage.color = targetImageColorError;
				break;
			case ScannerState.Success:
				targetImage.color = targetImageColorSuccess;
				break;
		}
	}

	/// <summary>
	/// Decoded text that is not a URL is ignored, but it is still stored in lastURL. A URL without
	/// an allowed prefix shows the error state.
	/// </summary>
	private void UpdateDecoder()
	{
		if (decoder != null)
		{
			DecodeResult result = decoder.Result;
			if (result.Success)
			{
				string url = result.Text;

				// decoder result can trigger PER FRAME
				if (url != lastURL)
				{
					// set last url read (so it doesn't freak out)
					lastURL = url;

					if (IsURL(url))
					{
						if (IsValidURL(url))
						{
							// open URL
							SetDisplays(ScannerState.Success);
							// The Success state is set before OpenURL hands the link to the
							// system.
							Application.OpenURL(url);
						}
						else
						{
							// display error messages about an invalid URL
							SetDisplays(ScannerState.Error);
						}
					}
				}
			}
		}
	}

	private void UpdateInputs()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			ExitScreen();
		}
	}

	/// <summary>
	/// The camera layout is updated first, then the decoder result, then input; Escape leaves
	/// through ExitScreen.
	/// </summary>
	private void Update()
	{
		UpdateCamera();
		UpdateDecoder();

		UpdateInputs();
	}
}

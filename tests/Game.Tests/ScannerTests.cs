using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

/// <summary>The arcade login scanner, scene 7: QR codes from the back camera open the portal's addresses.</summary>
public class ScannerTests : System.IDisposable
{
	const string PortalAddress = "https://gameportal.example/arcade/login?code=4711";

	static readonly WebCamDevice Front = new WebCamDevice("front", true);
	static readonly WebCamDevice Back = new WebCamDevice("back", false);

	static int ActiveScene { get { return SceneManager.GetActiveScene().buildIndex; } }

	// The camera now shows a QR code holding text (its picture's rows bottom to top, as the engine gives them).
	static void ShowCode(string text)
	{
		const int size = 160;
		BitMatrix code = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, size, size);
		Color32[] pixels = new Color32[size * size];
		for (int y = 0; y < size; y++)
		{
			for (int x = 0; x < size; x++)
			{
				byte v = code[x, y] ? (byte)0 : (byte)255;
				pixels[(size - 1 - y) * size + x] = new Color32(v, v, v, 255);
			}
		}
		WebCamTexture.SetFrame(pixels, size, size);
	}

	static void StartScene(int index, params WebCamDevice[] cameras)
	{
		TestGame.Setup();
		WebCamTexture.devices = cameras;
		WebCamTexture.SetFrame(null, 0, 0);
		EngineHost.LoadScene(index);
		EngineHost.RunFrame();
	}

	// The cameras are the machine's, not the engine's: the other tests find none, as before.
	public void Dispose()
	{
		WebCamTexture.devices = new WebCamDevice[0];
		WebCamTexture.SetFrame(null, 0, 0);
	}

	[Fact]
	public void PortalAddressIsOpenedOnce()
	{
		StartScene(HelperConsts.ARCADE_LOGIN_SCENE, Front, Back);
		ShowCode(PortalAddress);
		EngineHost.RunFrames(3);
		Assert.Equal(new[] { PortalAddress }, EngineHost.openedURLs);
		Assert.Equal(Scenes.scanner.targetImageColorSuccess, Scenes.scanner.targetImage.color);
		Assert.True(Scenes.scanner.waifuSuccess.activeSelf);

		// The code held in view for more pictures is not opened again.
		for (int i = 0; i < 3; i++)
		{
			ShowCode(PortalAddress);
			EngineHost.RunFrames(2);
		}
		Assert.Single(EngineHost.openedURLs);
	}

	[Fact]
	public void TextIsIgnoredAndAnotherAddressShowsTheError()
	{
		StartScene(HelperConsts.ARCADE_LOGIN_SCENE, Back);
		RectTransform window = Scenes.GetField<RectTransform>(Scenes.scanner, "messageWindow");

		ShowCode("gameportal.example arcade 4711");
		EngineHost.RunFrames(3);
		Assert.False(window.gameObject.activeSelf);
		Assert.Equal(Scenes.scanner.targetImageColorDefault, Scenes.scanner.targetImage.color);

		ShowCode("http://gameportal.example.other.example/login");
		EngineHost.RunFrames(3);
		Assert.Empty(EngineHost.openedURLs);
		Assert.True(window.gameObject.activeSelf);
		Assert.Equal(Scenes.scanner.targetImageColorError, Scenes.scanner.targetImage.color);
		Assert.True(Scenes.scanner.waifuError.activeSelf);

		// The error hides itself after 10 s and scanning goes on.
		EngineHost.RunFrames(11 * 60);
		Assert.False(window.gameObject.activeSelf);
		Assert.True(Scenes.scanner.waifuTakepicture.activeSelf);
		ShowCode("https://studio.example/arcade");
		EngineHost.RunFrames(3);
		Assert.Equal(new[] { "https://studio.example/arcade" }, EngineHost.openedURLs);
	}

	[Fact]
	public void WithoutBackCameraTheTitleDisablesTheScanner()
	{
		StartScene(HelperConsts.TITLE_SCENE, Front);
		Assert.False(Scenes.title.arcadeScannerButton.interactable);
		Assert.True(Scenes.title.arcadeScannerDisabledImage.enabled);
		// Reached anyway, the scanner goes straight back to the title.
		EngineHost.LoadScene(HelperConsts.ARCADE_LOGIN_SCENE);
		TestGame.RunUntil(() => ActiveScene == HelperConsts.TITLE_SCENE, 10, "the title");

		StartScene(HelperConsts.TITLE_SCENE, Back);
		Assert.True(Scenes.title.arcadeScannerButton.interactable);
		Scenes.title.arcadeScannerButton.onClick.Invoke();
		TestGame.RunUntil(() => ActiveScene == HelperConsts.ARCADE_LOGIN_SCENE, 10, "the scanner");
		// Back (Escape) returns to the title.
		EngineHost.RunFrame();
		EngineHost.PressKey(KeyCode.Escape);
		TestGame.RunUntil(() => ActiveScene == HelperConsts.TITLE_SCENE, 10, "the title");
	}
}

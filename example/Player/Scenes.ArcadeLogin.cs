using CielaSpike.Unity.Barcode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene 7, the arcade login scanner: QRArcadeScanner with its WebCamDecoder, the camera screen, the target,
/// the error message window, the mascots and an exit button (ExitScreen).
/// </summary>
public static partial class Scenes
{
	public static QRArcadeScanner scanner;
	public static Button scannerExitButton;

	static void BuildArcadeLogin()
	{
		scanner = Create("QRArcadeScanner", null, typeof(RectTransform), typeof(Canvas), typeof(QRArcadeScanner), typeof(WebCamDecoder)).GetComponent<QRArcadeScanner>();
		scanner.targetImageColorDefault = Color.white;
		scanner.targetImageColorSuccess = Color.green;
		scanner.targetImageColorError = Color.red;
		scannerExitButton = CreateButton("Exit", scanner.transform, scanner.ExitScreen);
	}
}

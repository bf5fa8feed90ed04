using System.Security.Cryptography;
using UnityEngine;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

/// <summary>
/// Mobile login for this machine. The machine makes a one-time password and shows it, with its
/// machine ID, as a QR code of the server's login page; a login that the server then sends back
/// must carry the same password (Authenticate). The login, register and account-settings URLs of
/// the server are built here too, on the server address the rest of the game uses.
/// </summary>
[System.Serializable]
public class QRManager : MonoBehaviour {
	public static QRManager instance;

	public int qrSize = 256;
	public float qrRefreshTime = 300f;

	private string machinePass;
	private Texture2D qrTexture;

	public virtual void Awake() {
		instance = this;
	}

	private string ServerURL(string page) {
		return HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL) + "/access/unsecure/" + page + "?";
	}

	private string MachineParams() {
		if (string.IsNullOrEmpty(machinePass))
			machinePass = NewMachinePass();
		return "&MID=" + GlobalVars.machineID + "&MPASS=" + machinePass;
	}

	private static string NewMachinePass() {
		const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		char[] pass = new char[12];
		for (int i = 0; i < pass.Length; i++)
			pass[i] = chars[RandomNumberGenerator.GetInt32(chars.Length)];
		return new string(pass);
	}

	/// <summary>
	/// True when a login for this machine carries the password the machine last made.
	/// </summary>
	public bool Authenticate(string machinePassword) {
		return !string.IsNullOrEmpty(machinePass) && machinePassword == machinePass;
	}

	/// <summary>
	/// A login with user name and password, or (from Facebook) with the user name and the
	/// Facebook token.
	/// </summary>
	public string GenerateManualMobileLoginURL(string username, string password, string fbToken) {
		return ServerURL("mobile_login.php") + "USER=" + WWW.EscapeURL(username ?? string.Empty) + "&PASS=" + WWW.EscapeURL(password ?? string.Empty)
			+ "&FB_TOKEN=" + WWW.EscapeURL(fbToken ?? string.Empty) + MachineParams();
	}

	/// <summary>
	/// A login with the token saved from an earlier login.
	/// </summary>
	public string GenerateAutomaticMobileLoginURL(string username, string token) {
		return ServerURL("mobile_login.php") + "USER=" + WWW.EscapeURL(username ?? string.Empty) + "&TOKEN=" + WWW.EscapeURL(token ?? string.Empty) + MachineParams();
	}

	public string GenerateRegisterURL(string username, string password, string email, string fbUserId, string fbToken) {
		return ServerURL("mobile_register.php") + "USER=" + WWW.EscapeURL(username ?? string.Empty) + "&PASS=" + WWW.EscapeURL(password ?? string.Empty)
			+ "&EMAIL=" + WWW.EscapeURL(email ?? string.Empty) + "&FB_USER_ID=" + WWW.EscapeURL(fbUserId ?? string.Empty) + "&FB_TOKEN=" + WWW.EscapeURL(fbToken ?? string.Empty);
	}

	/// <summary>
	/// The account page of the logged-in player.
	/// </summary>
	public string GetSettingsURL() {
		return ServerURL("account_settings.php") + "USER=" + WWW.EscapeURL(SaveData.GetString("mobile-login-un")) + "&TOKEN=" + WWW.EscapeURL(SaveData.GetString("mobile-login-token"));
	}

	/// <summary>
	/// Makes a new machine password and shows its login QR code in GlobalVars' QR image.
	/// </summary>
	public void GenerateQRCode() {
		machinePass = NewMachinePass();
		string url = ServerURL("qr_login.php") + MachineParams().Substring(1);

		QRCodeWriter writer = new QRCodeWriter();
		BitMatrix matrix = writer.encode(url, BarcodeFormat.QR_CODE, qrSize, qrSize);
		if (qrTexture == null || qrTexture.width != matrix.Width || qrTexture.height != matrix.Height) {
			qrTexture = new Texture2D(matrix.Width, matrix.Height);
			qrTexture.filterMode = FilterMode.Point;
		}
		Color32[] pixels = new Color32[matrix.Width * matrix.Height];
		Color32 dark = new Color32(0, 0, 0, 255);
		Color32 light = new Color32(255, 255, 255, 255);
		// The matrix starts at the top row, the texture at the bottom row.
		for (int y = 0; y < matrix.Height; y++)
			for (int x = 0; x < matrix.Width; x++)
				pixels[(matrix.Height - 1 - y) * matrix.Width + x] = matrix[x, y] ? dark : light;
		qrTexture.SetPixels32(pixels);
		qrTexture.Apply();

		if (GlobalVars.instance != null && GlobalVars.instance.qrObject != null)
			GlobalVars.instance.qrObject.texture = qrTexture;
	}

	/// <summary>
	/// Makes a new code now and then again every qrRefreshTime seconds, so a code already used
	/// to log in is not good for long.
	/// </summary>
	public void GenerateQRRepeating() {
		CancelInvoke("GenerateQRCode");
		GenerateQRCode();
		InvokeRepeating("GenerateQRCode", qrRefreshTime, qrRefreshTime);
	}
}

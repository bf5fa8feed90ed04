using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Small helpers shared by many scripts. The Decrypt overloads are extension methods too, so an
/// obscured value can be read as value.Decrypt().
/// </summary>
public static class HelperMethods {

	/// <summary>
	/// The expected signing certificate's char string and hash code, checked by CheckSignature.
	/// No certificate is set here, so the check never matches.
	/// </summary>
	public static ObscuredString obsCertSig = string.Empty;
	public static ObscuredString obsCertHash = string.Empty;

	public static bool Decrypt(this ObscuredBool value) {
		return value;
	}

	public static int Decrypt(this ObscuredInt value) {
		return value;
	}

	public static string Decrypt(this ObscuredString value) {
		return value;
	}

	/// <summary>
	/// Decodes a server reply that came back encrypted, or returns null when the text is not in
	/// that form; callers then use the reply as it is. No encrypted form is known here, so every
	/// reply is plain.
	/// </summary>
	public static string Decrypt(string text) {
		return null;
	}

	/// <summary>
	/// Wraps text in a rich-text colour tag, e.g. "<color=#FF8000>text</color>".
	/// </summary>
	public static string TextColor(string text, Color color) {
		return "<color=#" + RGBToHex(color) + ">" + text + "</color>";
	}

	public static string RGBToHex(Color color) {
		return Helpers.RGBToHex(color);
	}

	public static Color HexToRGB(string hex) {
		return Helpers.HexToRGB(hex);
	}

	/// <summary>
	/// Hue, saturation and value from 0 to 1; alpha is 1.
	/// </summary>
	public static Color HSVToRGB(float h, float s, float v) {
		float sector = Mathf.Repeat(h, 1f) * 6f;
		int i = Mathf.FloorToInt(sector);
		float f = sector - i;
		float p = v * (1f - s);
		float q = v * (1f - s * f);
		float t = v * (1f - s * (1f - f));
		switch (i) {
			case 0: return new Color(v, t, p, 1f);
			case 1: return new Color(q, v, p, 1f);
			case 2: return new Color(p, v, t, 1f);
			case 3: return new Color(p, q, v, 1f);
			case 4: return new Color(t, p, v, 1f);
			default: return new Color(v, p, q, 1f);
		}
	}

	/// <summary>
	/// Scales the colour so its largest channel becomes 1, as Lights.BrightestColors does; black
	/// stays black. Alpha is kept.
	/// </summary>
	public static Color BrightestColor(Color color) {
		float brightest = Mathf.Max(Mathf.Max(color.r, color.g), color.b);
		if (brightest <= 0) return color;
		return new Color(color.r / brightest, color.g / brightest, color.b / brightest, color.a);
	}

	/// <summary>
	/// Reads a controller setting saved as a key code number (or name). Anything else, such as an
	/// axis name, gives KeyCode.None.
	/// </summary>
	public static KeyCode ParseKey(string setting) {
		KeyCode key;
		if (Enum.TryParse(setting, out key) && Enum.IsDefined(typeof(KeyCode), key)) return key;
		return KeyCode.None;
	}

	/// <summary>
	/// True while the axis setting is held: "JoyAxis3+" is axis JoyAxis3 above 0, "MouseW-" is
	/// the wheel below 0 (the names Service.SeekInput records).
	/// </summary>
	public static bool ProcessAxis(string setting) {
		if (string.IsNullOrEmpty(setting) || setting.Length < 2) return false;
		char direction = setting[setting.Length - 1];
		if (direction != '+' && direction != '-') return false;
		float value = Input.GetAxisRaw(setting.Substring(0, setting.Length - 1));
		return (direction == '+') ? value > 0f : value < 0f;
	}

	public static string ToStringHack(Hash128 hash) {
		return hash.ToString();
	}

	/// <summary>
	/// The player name in a net stat; a stat with no name gives "P" and the player's place.
	/// </summary>
	public static string ParseNetStatName(string netStat, int position) {
		string name = netStat.Length == 0 ? string.Empty : NetworkingHelperMethods.ParseNetStatName(netStat);
		return string.IsNullOrEmpty(name) ? "P" + position : name;
	}

	public static string FillZeros(int digits, float value) {
		return NetworkingHelperMethods.FillZeros(digits, value);
	}

	public static string FloatToTime(float seconds) {
		return NetworkingHelperMethods.FloatToTime(seconds);
	}

	public static Vector3 WithY(this Vector3 vector, float y) {
		vector.y = y;
		return vector;
	}

	// The song view's high-score columns. Each returns one line per entry of names, in rich text:
	// the entry of the score just played on this song in lastColor, the logged-in player's own
	// entries in playerColor and the rest in color; Values and Percentages show pro scores in
	// proColor.

	public static string[] GetHighScoreRanks(string[] names, float[] scores, int[] ranks, Color color, Color playerColor, Color lastColor, string playerName, bool playerLogin, string songTitle, string lastSong, float lastScore) {
		string[] lines = new string[names.Length];
		for (int i = 0; i < names.Length; i++) {
			lines[i] = TextColor(ranks[i].ToString(), HighScoreColor(i, names, scores, color, playerColor, lastColor, playerName, playerLogin, songTitle, lastSong, lastScore));
		}
		return lines;
	}

	public static string[] GetHighScoreNames(string[] names, float[] scores, int[] ranks, Color color, Color playerColor, Color lastColor, string playerName, bool playerLogin, string songTitle, string lastSong, float lastScore) {
		string[] lines = new string[names.Length];
		for (int i = 0; i < names.Length; i++) {
			lines[i] = TextColor(names[i], HighScoreColor(i, names, scores, color, playerColor, lastColor, playerName, playerLogin, songTitle, lastSong, lastScore));
		}
		return lines;
	}

	public static string[] GetHighScoreValues(string[] names, float[] scores, float[] percents, bool[] proScores, int[] ranks, Color color, Color playerColor, Color lastColor, Color proColor, string playerName, bool playerLogin, string songTitle, string lastSong, float lastScore) {
		string[] lines = new string[names.Length];
		for (int i = 0; i < names.Length; i++) {
			Color lineColor = proScores[i] ? proColor : HighScoreColor(i, names, scores, color, playerColor, lastColor, playerName, playerLogin, songTitle, lastSong, lastScore);
			lines[i] = TextColor((scores[i] * 10).ToString("F0"), lineColor);
		}
		return lines;
	}

	public static string[] GetHighScorePercentages(string[] names, float[] scores, float[] percents, bool[] proScores, int[] ranks, Color color, Color playerColor, Color lastColor, Color proColor, string playerName, bool playerLogin, string songTitle, string lastSong, float lastScore) {
		string[] lines = new string[names.Length];
		for (int i = 0; i < names.Length; i++) {
			Color lineColor = proScores[i] ? proColor : HighScoreColor(i, names, scores, color, playerColor, lastColor, playerName, playerLogin, songTitle, lastSong, lastScore);
			lines[i] = TextColor(percents[i].ToString("F2") + "%", lineColor);
		}
		return lines;
	}

	private static Color HighScoreColor(int i, string[] names, float[] scores, Color color, Color playerColor, Color lastColor, string playerName, bool playerLogin, string songTitle, string lastSong, float lastScore) {
		if (lastScore > 0 && scores[i] == lastScore && string.Equals(songTitle, lastSong)) return lastColor;
		if (playerLogin && string.Equals(names[i], playerName)) return playerColor;
		return color;
	}
}

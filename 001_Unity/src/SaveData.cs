using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's settings store, used like PlayerPrefs: ints, floats and strings by key. Everything
/// lives in one text file under Application.persistentDataPath, one entry a line, so settings
/// and the coin/credit balance last across starts. The file is read on first use, and again when
/// another program has written it since SaveData last read or wrote it. Values reach the file on
/// Save, and when the application quits.
/// </summary>
public static class SaveData {
	private const string fileName = "savedata.txt";

	private static Dictionary<string, object> values;
	// The file's last write time when SaveData last read or wrote it.
	private static DateTime fileTime;

	static SaveData() {
		Application.quitting += Save;
	}

	// Each line is "type TAB key TAB value" with type i, f or s; a backslash escapes a backslash,
	// tab or line break inside the key or value.
	private static Dictionary<string, object> Values {
		get {
			string path = Path.Combine(Application.persistentDataPath, fileName);
			if (values == null || File.GetLastWriteTimeUtc(path) != fileTime) {
				values = new Dictionary<string, object>();
				fileTime = File.GetLastWriteTimeUtc(path);
				if (File.Exists(path)) {
					foreach (string line in File.ReadAllLines(path, Encoding.UTF8)) {
						string[] parts = line.Split('\t');
						if (parts.Length != 3) continue;
						string key = Unescape(parts[1]);
						string value = Unescape(parts[2]);
						int intValue;
						float floatValue;
						if (parts[0] == "i" && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue)) values[key] = intValue;
						else if (parts[0] == "f" && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue)) values[key] = floatValue;
						else if (parts[0] == "s") values[key] = value;
					}
				}
			}
			return values;
		}
	}

	public static int GetInt(string key) {
		return GetInt(key, 0);
	}

	/// <summary>
	/// A missing key, or one that holds another type, gives defaultValue.
	/// </summary>
	public static int GetInt(string key, int defaultValue) {
		object value;
		return (Values.TryGetValue(key, out value) && value is int) ? (int)value : defaultValue;
	}

	public static string GetString(string key) {
		return GetString(key, string.Empty);
	}

	public static string GetString(string key, string defaultValue) {
		object value;
		return (Values.TryGetValue(key, out value) && value is string) ? (string)value : defaultValue;
	}

	public static void SetInt(string key, int value) {
		Values[key] = value;
	}

	public static void SetFloat(string key, float value) {
		Values[key] = value;
	}

	/// <summary>
	/// null is stored as an empty string.
	/// </summary>
	public static void SetString(string key, string value) {
		Values[key] = value ?? string.Empty;
	}

	public static bool HasKey(string key) {
		return Values.ContainsKey(key);
	}

	public static void DeleteKey(string key) {
		Values.Remove(key);
	}

	/// <summary>
	/// Writes every value to the file.
	/// </summary>
	public static void Save() {
		Dictionary<string, object> current = Values;
		List<string> lines = new List<string>(current.Count);
		foreach (KeyValuePair<string, object> pair in current) {
			string type = (pair.Value is int) ? "i" : (pair.Value is float) ? "f" : "s";
			string value = (pair.Value is float) ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
			lines.Add(type + "\t" + Escape(pair.Key) + "\t" + Escape(value));
		}
		string path = Path.Combine(Application.persistentDataPath, fileName);
		File.WriteAllLines(path, lines.ToArray(), Encoding.UTF8);
		fileTime = File.GetLastWriteTimeUtc(path);
	}

	private static string Escape(string text) {
		return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
	}

	private static string Unescape(string text) {
		if (text.IndexOf('\\') < 0) return text;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; i++) {
			char c = text[i];
			if (c == '\\' && i + 1 < text.Length) {
				i++;
				c = text[i];
				if (c == 't') c = '\t';
				else if (c == 'n') c = '\n';
				else if (c == 'r') c = '\r';
			}
			sb.Append(c);
		}
		return sb.ToString();
	}
}

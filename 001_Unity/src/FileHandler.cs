using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Text files as arrays of lines, and cached images. A null folder means
/// Application.persistentDataPath; an empty folder means the name as it stands, relative to the
/// working folder (where GlobalVars looks for the prefs files with File.Exists).
/// </summary>
public static class FileHandler {

	private static string GetPath(string fileName, string folder) {
		if (folder == null) folder = Application.persistentDataPath;
		return (folder.Length == 0) ? fileName : Path.Combine(folder, fileName);
	}

	/// <summary>
	/// Returns null when the file does not exist.
	/// </summary>
	public static string[] ReadFile(string fileName, string folder = null) {
		string path = GetPath(fileName, folder);
		if (!File.Exists(path)) return null;
		return File.ReadAllLines(path, Encoding.UTF8);
	}

	public static void WriteFile(string fileName, string[] lines) {
		WriteFile(fileName, null, lines);
	}

	public static void WriteFile(string fileName, string folder, string[] lines) {
		string path = GetPath(fileName, folder);
		string directory = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
		File.WriteAllLines(path, lines, Encoding.UTF8);
	}

	/// <summary>
	/// Reads a PNG written by WriteImage; null when none is cached.
	/// </summary>
	public static Texture2D ReadImage(string name) {
		string path = GetPath(name + ".png", null);
		if (!File.Exists(path)) return null;
		Texture2D texture = new Texture2D(2, 2);
		texture.LoadImage(File.ReadAllBytes(path));
		return texture;
	}

	public static void WriteImage(string name, Texture2D texture) {
		string path = GetPath(name + ".png", null);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, texture.EncodeToPNG());
	}
}

// Stand-in for the Unity engine (not the engine itself): where the texts the game sets on screen are reported to the host.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	/// <summary>
	/// Nothing is drawn: each text component (UI Text, TextMesh, GUIText, TextMeshPro) calls
	/// onTextChanged with itself and its new text whenever its text changes, so the host can show it.
	/// It also gives the rough text measures the components report, as nothing lays text out.
	/// </summary>
	public static class TextDisplay
	{
		public static Action<Component, string> onTextChanged;

		internal static void Changed(Component component, string oldText, string newText)
		{
			if (oldText != newText && onTextChanged != null)
			{
				onTextChanged(component, newText);
			}
		}

		// A glyph is taken as half the font size wide and a line as 1.2 font sizes high; rich-text tags take no room.
		internal static float Width(string text, float fontSize)
		{
			int longest = 0;
			foreach (string line in Lines(text))
			{
				longest = Math.Max(longest, line.Length);
			}
			return longest * fontSize * 0.5f;
		}

		internal static float Height(string text, float fontSize)
		{
			return string.IsNullOrEmpty(text) ? 0f : Lines(text).Length * fontSize * 1.2f;
		}

		static string[] Lines(string text)
		{
			return Regex.Replace(text ?? "", "<[^>]*>", "").Split('\n');
		}
	}
}

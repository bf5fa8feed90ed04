// Stand-in for the Unity engine (not the engine itself): Application (folders the host sets, OpenURL recorded, Quit ends the loop and raises quitting) and its enums.
using System;

namespace UnityEngine
{
	public delegate void LogCallback(string condition, string stackTrace, LogType type);

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Application
	{
		public static event LogCallback logMessageReceived;

		internal static void ClearLogHandlers() { logMessageReceived = null; }

		static bool s_InLogCallback;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (s_InLogCallback) return;
			s_InLogCallback = true;
			try { if (logMessageReceived != null) logMessageReceived(condition, stackTrace, type); }
			catch (Exception e) { if (EngineHost.logEcho) Console.WriteLine("[log handler] " + e); }
			finally { s_InLogCallback = false; }
		}

		public static string persistentDataPath { get { return EngineHost.persistentDataPath; } }

		public static string streamingAssetsPath { get { return EngineHost.streamingAssetsPath; } }

		public static string dataPath { get { return EngineHost.dataPath; } }

		public static RuntimePlatform platform { get { return EngineHost.platform; } }

		/// <summary>
		/// Fixed in this stub; Unity returns the version of the engine that is running.
		/// </summary>
		public static string unityVersion { get { return "2017.4.0f1"; } }

		public static SystemLanguage systemLanguage { get { return EngineHost.systemLanguage; } }

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// Only records the URL here; Unity opens it in the browser or the app that handles it.
		/// </summary>
		public static void OpenURL(string url) { EngineHost.openedURLs.Add(url); }

		public static void Quit() { EngineHost.quitRequested = true; }

		/// <summary>Raised when the application quits, after OnApplicationQuit.</summary>
		public static event Action quitting;

		internal static void RaiseQuitting() { if (quitting != null) quitting(); }
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17,
		WSAPlayerX86 = 18,
		WSAPlayerX64 = 19,
		WSAPlayerARM = 20,
		PS4 = 25,
		XboxOne = 27,
		tvOS = 31,
		Switch = 32
	}

	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		Chinese = 6,
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
		Greek = 16,
		Hebrew = 17,
		Hugarian = 18,
		Icelandic = 19,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Latvian = 24,
		Lithuanian = 25,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35,
		Thai = 36,
		Turkish = 37,
		Ukrainian = 38,
		Vietnamese = 39,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		Unknown = 42,
		Hungarian = 18
	}
}

// Stand-in for the Unity engine (not the engine itself): Debug, raising Application.logMessageReceived; console echo only when the host asks.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			if (stackTrace == null)
				stackTrace = type == LogType.Log ? "" : new System.Diagnostics.StackTrace(2, true).ToString();
			if (EngineHost.logEcho) Console.WriteLine("[" + type + "] " + text);
			Application.RaiseLog(text, stackTrace, type);
		}

		public static void Log(object message) { Write(LogType.Log, message, null); }

		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }

		public static void LogError(object message) { Write(LogType.Error, message, null); }

		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
	}
}

/*
 * Mirrors every Unity log message onto an on-screen Text, coloured by severity. It keeps only the
 * newest maxLines entries and also passes the uncoloured message to FileLog.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class UILog : MonoBehaviour
{
	[SerializeField]
	private Text logText;

	[SerializeField]
	private int maxLines = 3;

	private int numLines = 0;

	private List<string> lines = new List<string>();

	private static UILog instance;

	private void Awake()
	{
		instance = this;

		logText.text = string.Empty;
		logText.supportRichText = true;

		// Removing the handler before adding it keeps the same handler from being registered
		// twice.
		Application.logMessageReceived -= HandleLog;
		Application.logMessageReceived += HandleLog;
	}

	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		string startTag;
		string endTag = "</color>";

		switch (type)
		{
			case LogType.Warning:
				startTag = "<color=yellow>";
				break;
			case LogType.Error:
				startTag = "<color=red>";
				break;
			case LogType.Exception:
				startTag = "<color=red>";
				break;
			default:
				startTag = "<color=white>";
				break;
		}

		string message = logString;
		if (type == LogType.Exception || type == LogType.Error)
		{
			// Errors and exceptions carry their stack trace on the next line.
			message = logString + "\n" + stackTrace;
		}

		string entireLog = startTag + message + endTag;
		UILog.Add(entireLog);
		FileLog.Add(message);
	}

	public static void Add(string nextLine)
	{
		if (UILog.instance != null)
		{
			UILog.instance.AddLine(nextLine);
		}
	}

	private void AddLine(string nextLine)
	{
		lines.Add(nextLine + '\n');
		numLines++;

		// numLines tracks the number of entries in the list. With maxLines at 3, adding a fourth
		// line drops the oldest.
		while (numLines > maxLines)
		{
			lines.RemoveAt(0);
			numLines = numLines - 1;
		}

		// The text is rebuilt from the remaining lines in order, oldest first.
		logText.text = string.Empty;
		for (int i = 0; i < lines.Count; i++)
		{
			logText.text += lines[i];
		}
	}
}

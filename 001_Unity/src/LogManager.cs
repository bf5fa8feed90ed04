using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The operator's log on the machine: one line per coin (read by the Service bookkeeping page)
/// and one line per game (posted to the server by Communications.LogSync when it was not posted
/// at once). Both are text files in the folder given to Initialize, read and written through
/// FileHandler.
/// </summary>
public static class LogManager {
	private const string coinFileName = "coins.txt";
	private const string gameFileName = "games.txt";

	private static string logFolder;

	[Serializable]
	public class CoinEntry {
		public DateTime timeStamp;
		public float monetaryValue;
		public float creditsToCoins;
		public bool serviceCredit;
	}

	public class GameEntry {
		private string request;

		public GameEntry(string request) {
			this.request = request;
		}

		/// <summary>
		/// The score-post query, starting with GAMENO, as Communications.PostScore takes it.
		/// </summary>
		public string ToRequestString() {
			return request;
		}
	}

	public static void Initialize(string path) {
		logFolder = path;
	}

	private static string Folder {
		get { return logFolder ?? System.IO.Path.Combine(Application.persistentDataPath, "logs"); }
	}

	/// <summary>
	/// Logs one coin: its value, and the credits it bought as a share of a coin. A free (service)
	/// credit is worth nothing. Returns false when the log could not be written.
	/// </summary>
	public static bool AddCoinEntry(DateTime date, float valuePerCoin, float creditsToCoins, bool freeCredit) {
		string line = date.ToString("o", CultureInfo.InvariantCulture)
			+ "\t" + (freeCredit ? 0f : valuePerCoin).ToString("R", CultureInfo.InvariantCulture)
			+ "\t" + creditsToCoins.ToString("R", CultureInfo.InvariantCulture)
			+ "\t" + (freeCredit ? "1" : "0");
		return AppendLine(coinFileName, line);
	}

	public static CoinEntry[] GetCoinEntries() {
		List<CoinEntry> entries = new List<CoinEntry>();
		string[] lines = ReadLines(coinFileName);
		for (int i = 0; i < lines.Length; i++) {
			string[] fields = lines[i].Split('\t');
			CoinEntry entry = new CoinEntry();
			if (fields.Length != 4
				|| !DateTime.TryParse(fields[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out entry.timeStamp)
				|| !float.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out entry.monetaryValue)
				|| !float.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out entry.creditsToCoins))
				continue;
			entry.serviceCredit = fields[3] == "1";
			entries.Add(entry);
		}
		return entries.ToArray();
	}

	/// <summary>
	/// Logs a game with the same fields, in the same form, as the score post Communications sends
	/// after a game (LOG=1 marks it as coming from the log).
	/// </summary>
	public static void AddGameEntry(int gameNum, int numGamesSinceStartup, int machineID, int venueID, string version, int playerID, string title, float scoreAmount, float scorePercent, int notesHit, int notesTruePerfected, int notesPerfected, int notesMissed, int maxCombo, float accuracy, float startDifficulty, float endDifficulty, bool beginner, bool pro, bool triple, bool mini, int numFails, bool abandoned, bool quit, bool selected, int paid, int income, DateTime timeStamp, float machineOffset, float userOffset, int multiStatus, string inputs) {
		string request = "GAMENO=" + gameNum
			+ "&BOOTGAMES=" + numGamesSinceStartup
			+ "&MID=" + machineID
			+ "&VID=" + venueID
			+ "&PID=" + playerID
			+ "&TITLE=" + WWW.EscapeURL(title)
			+ "&SCORE=" + scoreAmount.ToString("F4")
			+ "&PERCENT=" + scorePercent.ToString("F6")
			+ "&HIT=" + notesHit
			+ "&TRUEPERFECT=" + notesTruePerfected
			+ "&PERFECT=" + notesPerfected
			+ "&MISS=" + notesMissed
			+ "&MAXCOMBO=" + maxCombo
			+ "&ACCURACY=" + accuracy.ToString("F4")
			+ "&DIFFICULTY_S=" + startDifficulty.ToString("F0")
			+ "&DIFFICULTY_E=" + endDifficulty.ToString("F0")
			+ "&BEGINNER=" + (beginner ? 1 : 0)
			+ "&FAILS=" + numFails
			+ "&ABANDONED=" + (abandoned ? 1 : 0)
			+ "&QUIT=" + (quit ? 1 : 0)
			+ "&SELECTED=" + (selected ? 1 : 0)
			+ "&PAID=" + paid
			+ "&INCOME=" + income
			+ "&DATE=" + timeStamp.ToString("yyyy-MM-dd") + "%20" + timeStamp.ToString("HH:mm:ss")
			+ "&OFFSET=" + machineOffset.ToString("F4")
			+ "&UOFFSET=" + (userOffset * 1000f).ToString("F0")
			+ "&MULTI=" + multiStatus
			+ "&M_PRO=" + (pro ? 1 : 0)
			+ "&M_TRIP=" + (triple ? 1 : 0)
			+ "&M_MINI=" + (mini ? 1 : 0)
			+ "&VERSION=" + version
			+ (string.IsNullOrEmpty(inputs) ? string.Empty : "&INPUTS=" + WWW.EscapeURL(inputs))
			+ "&LOG=1";
		if (!AppendLine(gameFileName, gameNum + "\t" + request))
			Debug.Log("LogManager | AddGameEntry | game #" + gameNum + " could not be logged.");
	}

	/// <summary>
	/// Every logged game by its game number; a later line for the same number replaces an
	/// earlier one.
	/// </summary>
	public static Dictionary<int, GameEntry> GetGameEntriesByGameNum() {
		Dictionary<int, GameEntry> entries = new Dictionary<int, GameEntry>();
		string[] lines = ReadLines(gameFileName);
		for (int i = 0; i < lines.Length; i++) {
			int tab = lines[i].IndexOf('\t');
			int gameNum;
			if (tab < 0 || !int.TryParse(lines[i].Substring(0, tab), out gameNum))
				continue;
			entries[gameNum] = new GameEntry(lines[i].Substring(tab + 1));
		}
		return entries;
	}

	/// <summary>
	/// When the game was installed or last updated: the "timeOfLastUpdate" GlobalVars stores, or
	/// now if there is none yet.
	/// </summary>
	public static DateTime GetLastUpdateTime() {
		DateTime time;
		if (DateTime.TryParseExact(SaveData.GetString("timeOfLastUpdate"), "yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
			return time;
		return DateTime.Now;
	}

	private static string[] ReadLines(string fileName) {
		return FileHandler.ReadFile(fileName, Folder) ?? new string[0];
	}

	private static bool AppendLine(string fileName, string line) {
		try {
			string[] lines = ReadLines(fileName);
			Array.Resize(ref lines, lines.Length + 1);
			lines[lines.Length - 1] = line;
			FileHandler.WriteFile(fileName, Folder, lines);
			return true;
		} catch (Exception e) {
			Debug.Log("LogManager | " + fileName + " | " + e.Message);
			return false;
		}
	}
}

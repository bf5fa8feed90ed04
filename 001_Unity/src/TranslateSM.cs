/*
 * Reads a StepMania-style chart text into a SongInfo and, outside preview, builds the playable
 * note field from it. LoadSong picks the SongInfo to fill: the preview object's or the one on
 * "Game Settings". ReadFile then parses the header tags through ReadTag and reads the note rows
 * through ReadRow, handing taps to CreateNote and finished holds to CreateHold. Beat-to-second
 * conversions read the tempo table of the Game Settings SongInfo held in `song`, not of
 * `songInfo`. The fields lastBeat, lastNoteType, multiHitCounter, measures and holdParent carry
 * state from one created note to the next, so ReadFile resets them before any note is made. When
 * the chart gives no levels, AssignNoteDifficulty5 derives them from note spacing, and
 * WriteNotefield puts holds and connectors into time order for play.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using UnityEngine;

[Serializable]
public partial class TranslateSM : MonoBehaviour{
	public bool inMenu = true;
	/// <summary>
	/// Key passed to AssetLoader.GetSongInstructions to fetch the chart text.
	/// </summary>
	public string songFile;
	
	/// <summary>
	/// Parent transform for every tap, hold note and connector created here.
	/// </summary>
	public GameObject notesContainer;
	
	/// <summary>
	/// The Game Settings SongInfo, cached by LoadScripts; GetNoteTime, GetNoteBeat, GetBPM and
	/// WriteNotefield read their tempo from it.
	/// </summary>
	private SongInfo song;
	/// <summary>
	/// The SongInfo that ReadFile fills: the preview object's in preview, else the Game Settings
	/// one.
	/// </summary>
	private SongInfo songInfo;
	private Evaluation evaluation;
	/// <summary>
	/// Set by the first LoadSong overload, and null when that call is not for a preview.
	/// </summary>
	public GameObject previewObject;
	public GameObject songObject;

	public int totalMeasures=0;
	public int totalNotes=0;
	
	/// <summary>
	/// Count of measures finished so far; CreateNote stamps it onto each tap and ReadFile copies it
	/// to totalMeasures.
	/// </summary>
	private int measures=0;
	public double beats=1;
	/// <summary>
	/// Grid sizes in beats from coarsest to finest, filled in Awake: index 0 is four beats and
	/// index 12 is 1/48 of a beat.
	/// </summary>
	public double[] timing;
	
	/// <summary>
	/// Rows of the measure being read; ReadFile empties it after each measure has been turned into
	/// notes.
	/// </summary>
	public List<string> notelineList = new List<string>();
	
	/// <summary>
	/// Scratch counts of window notes per timing index (13 slots, one per timing entry) for
	/// AssignNoteDifficulty5. Being static, they are shared by all instances.
	/// </summary>
	[NonSerialized]
	private static float[] timingNotecount = new float[13];
	/// <summary>
	/// Scratch weight per timing index, rebuilt for every window in AssignNoteDifficulty5.
	/// </summary>
	[NonSerialized]
	private static float[] timingDifficulty = new float[13];
	
	
	/// <summary>
	/// Beat of the last tap. CreateNote compares a new tap against it to spot chords and pauses,
	/// and ReadFile updates it only after each CreateNote call.
	/// </summary>
	private double lastBeat=0;
	private double lastBeatRecorded=0;
	public GameObject GameSettings;
	/// <summary>
	/// One slot per lane: the opening note of the hold being written in that lane, which later hold
	/// notes and connectors link to.
	/// </summary>
	public Note[] holdParent;
	/// <summary>
	/// Static, so once one instance reads a non-empty popular list, Start on later instances does
	/// not read it again.
	/// </summary>
	[NonSerialized]
	public static bool receivedPopularSongs = false;
	/// <summary>
	/// Lane of the last tap, -1 before any; a chord note in a lane next to it is marked as a mash.
	/// </summary>
	private int lastNoteType = -1;
	/// <summary>
	/// Size of the chord being built: 0 outside a chord, 2 once a second note lands on a beat, then
	/// one more per extra note.
	/// </summary>
	private int multiHitCounter=0;
	

	public float difficultyIntervalHard = 1;
	public float difficultyIntervalEasy = 0.5f;
	/// <summary>
	/// Weights used by AssignNoteDifficulty5. noteDiscount scales each timing index,
	/// offNoteDiscount applies to indices 4, 6 and 8, fastNoteDiscount to 5, 7 and 9, and
	/// multiNoteDiscount to chord notes.
	/// </summary>
	private float multiNoteDiscount = 3;
	private float offNoteDiscount = 0.5f;
	private float fastNoteDiscount = 1;
	private float noteDiscount = 2;
	/// <summary>
	/// Per tap, the lowest weight any difficulty window gave it; 0 stands for not yet set.
	/// </summary>
	List<int> noteMinimumDifficulty = new List<int>(700);
	
	/// <summary>
	/// Finds the object named "Game Settings" and caches its SongInfo in `song`. Start and the
	/// first LoadSong overload call it, since every timing method reads `song`.
	/// </summary>
	public virtual void LoadScripts() {
		GameSettings = GameObject.Find("Game Settings");
		song = (SongInfo)GameSettings.GetComponent(typeof(SongInfo));
		evaluation = (Evaluation)GameSettings.GetComponent(typeof(Evaluation));
	}
	
	/// <summary>
	/// The (float) casts store single-precision values such as 1/3, so every grid test on these
	/// values allows a small tolerance rather than requiring exact equality.
	/// </summary>
	public virtual void Awake() {
		timing = new double[13];
		timing[0] = 4;
		timing[1] = 2;
		timing[2] = 1;
		timing[3] = 0.5;
		timing[4] = (float)1/3;
		timing[5] = (float)1/4;
		timing[6] = (float)1/6;
		timing[7] = (float)1/8;
		timing[8] = (float)1/12;
		timing[9] = (float)1/16;
		timing[10] = (float)1/24;
		timing[11] = (float)1/32;
		timing[12] = (float)1/48;
	} 
	
	public virtual void Start() {
		LoadScripts();
		// Retried on each Start until a non-empty list has been read.
		if (!receivedPopularSongs) {
			GlobalVars.popularSonglist = FileHandler.ReadFile("popularSongs", null);
			if (!ReferenceEquals(GlobalVars.popularSonglist, null) && GlobalVars.popularSonglist.Length > 0)
				receivedPopularSongs = true;
		}
	}
	
	
	/// <summary>
	/// Keeps only the popular entries that are also keys of availableSongs, in their original
	/// order, using exact ordinal string comparison. Duplicate entries are kept, and a null list
	/// becomes empty.
	/// </summary>
	public virtual void TrimPopularSongs() {
		if(ReferenceEquals(GlobalVars.popularSonglist, null))
			GlobalVars.popularSonglist = new string[]{};
		List<string> buffer = new List<string>();
		for (int i = 0; i < GlobalVars.popularSonglist.Length; i++) {
			string ssong;
			foreach(var songItem in GlobalVars.availableSongs.Keys) {
				ssong = (string)songItem;
				if (string.Equals(ssong, GlobalVars.popularSonglist[i])) {
					buffer.Add(GlobalVars.popularSonglist[i]);
					break;
				}
			}
		}
		GlobalVars.popularSonglist = buffer.ToArray();
	}
	
	/// <summary>
	/// Returns the position of the upper-cased title in the popular list, or -1 when it is absent
	/// or the list was never read. For example, "abc" against {"XYZ","ABC"} returns 1, so entries
	/// must be stored upper-case to match.
	/// </summary>
	public virtual int GetPopularity(string songshorttitle) {
		int index = -1;
		if (receivedPopularSongs) {
		songshorttitle = songshorttitle.ToUpper();
		for (int i = 0; i < GlobalVars.popularSonglist.Length; i++) 
			if (string.Equals(songshorttitle, GlobalVars.popularSonglist[i])) {
				index = i;
				break;
			}
		}
		return index;
	}
	
	/// <summary>
	/// Sets songFile and previewObject, then runs the two-argument LoadSong; a caller that yields
	/// on this waits for the whole read. previewTransform is only read when preview is true.
	/// </summary>
	public virtual IEnumerator LoadSong(string songFileIn, Transform previewTransform, bool preview, bool quick) {
		LoadScripts();
		songFile = songFileIn;
		previewObject = !preview ? null : previewTransform.gameObject;
		yield return StartCoroutine(LoadSong(preview, quick));
	}
	
	#region Loading and analysing
	/// <summary>
	/// Chooses the SongInfo target and then runs ReadFile on it.
	/// </summary>
	public virtual IEnumerator LoadSong(bool preview, bool quick) {
		if (preview)
		{
			songInfo = (SongInfo)previewObject.GetComponent(typeof(SongInfo));
			songObject = previewObject;
		}
		else
		{
			songInfo = (SongInfo)GameSettings.GetComponent(typeof(SongInfo));
			songObject = GameSettings;
		}
		yield return StartCoroutine(ReadFile(preview, quick));
	}
	/// <summary>
	/// Reads the chart of songFile, as the song instructions bundle gives it, into songInfo. The
	/// header is StepMania-style "#TAG:value;" entries: a value runs to its ';', over several lines
	/// if need be, and a tag left open ends where the next one starts. A line starting with "//" is
	/// a comment, and tags the game does not use are skipped. With preview it stops at #NOTES, which
	/// is all the song wheel needs; otherwise the rows after #NOTES become the notes. A line that
	/// cannot be read is logged and leaves the song not selectable, and a song that is not
	/// selectable gets no notes. preloaded is set in every case, since the wheel waits for it.
	/// </summary>
	public virtual IEnumerator ReadFile(bool preview, bool quick) {
		// The wheel unloads the instructions once it is built, so gameplay loads them again.
		yield return StartCoroutine(AssetLoader.instance.WaitForSongInstructionsToLoad());
		string chart = AssetLoader.instance.GetSongInstructions(songFile);
		// Replacing "\r\n" first makes a Windows line ending give one line break rather than an
		// empty line between, and a lone '\r' still splits. For example, "a\r\nb" gives ["a","b"].
		string[] lines = string.IsNullOrEmpty(chart) ? new string[0] : chart.Replace("\r\n", "\n").Split('\n', '\r');
		bool valid = true;
		// With no lines the loop below does nothing and notesLine stays -1, so the song ends up
		// not selectable either way.
		if (lines.Length == 0) valid = ChartError("no chart text");
		
		// Raw value per upper-case tag; a tag repeated later in the header overwrites the earlier
		// one.
		Dictionary<string, string> tags = new Dictionary<string, string>();
		// The tag whose value is still open, or null when none is.
		string tag = null;
		StringBuilder value = new StringBuilder(40);
		// Index of the first line after #NOTES, or -1 if the header never reaches it.
		int notesLine = -1;
		for (int i = 0; i < lines.Length; i++) {
			// In the header only a line starting with "//" is a comment, so a value that contains
			// "//" survives.
			string line = ChartLine(lines[i], false);
			if (line.Length == 0) continue;
			if (line[0] == '#') {
				// A new '#' line closes a tag left open without its ';'.
				if (tag != null) tags[tag] = value.ToString();
				tag = null;
				int colon = line.IndexOf(':');
				// After this error tag stays null, so any continuation lines that follow are
				// reported by the branch below.
				if (colon < 0) {
					valid = ChartError("line " + (i + 1) + ": " + line);
					continue;
				}
				// The name between '#' and the first ':', so "#title:" matches TITLE.
				tag = line.Substring(1, colon - 1).Trim().ToUpper();
				// Anything after "#NOTES:" on the same line is not read; rows start on the next
				// line.
				if (tag == "NOTES") {
					notesLine = i + 1;
					break;
				}
				value.Length = 0;
				line = line.Substring(colon + 1);
			} else if (tag == null) {
				valid = ChartError("line " + (i + 1) + ": " + line);
				continue;
			} else value.Append('\n');
			// The value runs to the first ';'; text after it on the line is dropped. For example,
			// "#TITLE:Foo;bar" gives "Foo".
			int end = line.IndexOf(';');
			value.Append(end < 0 ? line : line.Substring(0, end));
			if (end >= 0) {
				tags[tag] = value.ToString();
				tag = null;
			}
		}
		// When #NOTES ended the header, tag is "NOTES" and must not be stored, hence the notesLine
		// test.
		if (notesLine < 0 && tag != null) tags[tag] = value.ToString();
		// Each value is trimmed before ReadTag sees it; the logged error shows the untrimmed
		// value.
		foreach (KeyValuePair<string, string> pair in tags)
			if (!ReadTag(pair.Key, pair.Value.Trim(), preview)) valid = ChartError("#" + pair.Key + ":" + pair.Value);
		
		// Unlocks name this song and its banner, so they wait for the whole header. The wheel
		// registers them once; gameplay gets them with the selected song.
		string unlock;
		// Only preview registers the lock, so the wheel registers it once.
		if (preview && tags.TryGetValue("LEVELLOCK", out unlock)) {
			int level;
			if (!int.TryParse(unlock.Trim(), out level)) valid = ChartError("#LEVELLOCK:" + unlock);
			else {
				songInfo.levelLock = new LevelUnlockCondition(songInfo.GetUniqueName(), songInfo.bannerFileName.ToString(), level);
				GlobalVars.instance.AddSongLevelUnlock(songInfo.levelLock);
			}
		}
		// For example, "songa=80=2" means a score of 80 percent at difficulty 2 on "songa". The
		// song name is lower-cased before the condition is registered.
		if (preview && tags.TryGetValue("UNLOCKCONDITIONS", out unlock)) {
			// Each entry is "song=percent=difficulty": a score on another song that unlocks this one.
			songInfo.unlockConditions.Clear();
			foreach (string entry in SplitList(unlock)) {
				string[] condition = entry.Split('=');
				float percent;
				int difficulty;
				if (condition.Length != 3 || condition[0].Trim().Length == 0 || !ReadFloat(condition[1], out percent) || !int.TryParse(condition[2].Trim(), out difficulty)) {
					valid = ChartError("#UNLOCKCONDITIONS entry " + entry);
					continue;
				}
				songInfo.unlockConditions.Add(GlobalVars.instance.AddUnlockCondition(new ScoreUnlockCondition(condition[0].Trim().ToLower(), songInfo.GetUniqueName(), songInfo.bannerFileName.ToString(), percent, difficulty)));
			}
		}
		
		// The wheel needs a title, a tempo, difficulty lists of one length (the difficulty items
		// take both by index), a category (the song view shows the first) and the notes.
		songInfo.selectable = valid && notesLine >= 0 && songInfo.title.Length > 0 && songInfo.bpms != null
			&& songInfo.diffSelections.Count > 0 && songInfo.diffSelections.Count == songInfo.diffDisplays.Count
			&& songInfo.categories.Count > 0;
		// Set before the preview exit and before the not-selectable exit, so a waiting wheel is
		// always released.
		songInfo.preloaded = true;
		if (preview) yield break;
		// The last chart's notes go, also when this one cannot be played.
		Notefield.instance.Clear();
		if (!songInfo.selectable) yield break;
		
		// Notes. Rows are gathered a measure at a time, since the measure's four beats are shared
		// out evenly over its rows. StepMania's chart fields after #NOTES end in ':' and are
		// skipped; the end of the text ends the notes as ';' does.
		holdParent = new Note[Notefield.notePanels];
		// The step between hold notes in beats; connectStep holds the same step as a float.
		Notefield.holdStep = 1 / Notefield.instance.holdNotesPerBeat;
		Notefield.connectStep = (float)Notefield.holdStep;
		// Chord and mash tracking in CreateNote reads these, so values left from a previous chart
		// would otherwise mark the first notes wrongly.
		lastBeat = 0;
		lastNoteType = -1;
		multiHitCounter = 0;
		measures = 0;
		notelineList.Clear();
		// Per lane: the beat of the open hold (-1 when none is open), its level and its lyrics,
		// all held until the closing '3' is read.
		double[] holdStart = new double[Notefield.notePanels];
		int[] holdLevel = new int[Notefield.notePanels];
		string[] holdLyrics = new string[Notefield.notePanels];
		for (int lane = 0; lane < Notefield.notePanels; lane++) holdStart[lane] = -1;
		bool levelsGiven = false;
		// The loop runs one step past the last line and treats it as ";", so a chart without a
		// final ';' still flushes its last measure.
		for (int i = notesLine; i <= lines.Length; i++) {
			string line = i < lines.Length ? ChartLine(lines[i], true) : ";";
			// Blank lines and StepMania field lines ending in ':' are skipped.
			if (line.Length == 0 || line.EndsWith(":")) continue;
			if (line != "," && line != ";") {
				notelineList.Add(line);
				continue;
			}
			for (int r = 0; r < notelineList.Count; r++) {
				// For example, in the third measure (measures 2) with 8 rows, row 3 falls on beat
				// 8 + 4*3/8 = 9.5.
				double beat = measures * 4 + 4.0 * r / notelineList.Count;
				string lanes, levels, lyrics;
				// A row that cannot be read still takes its place, so the rows after it keep their beats.
				if (!ReadRow(notelineList[r], out lanes, out levels, out lyrics)) {
					valid = ChartError("measure " + (measures + 1) + " row " + notelineList[r]);
					continue;
				}
				// A single row with levels turns off automatic levels for the whole chart.
				if (levels != null) levelsGiven = true;
				for (int lane = 0; lane < Notefield.notePanels; lane++) {
					// A note's level is the digit under its lane; -1 when the row gives none.
					int level = levels == null ? -1 : levels[lane] - '0';
					if (lanes[lane] == '1') {
						// CreateNote's only yield is at its end, so StartCoroutine runs all of its
						// work before the next lane is read.
						StartCoroutine(CreateNote(lane, beat, level, lyrics));
						// Updated after CreateNote, which compared the new note with the previous
						// value to detect a chord.
						lastBeat = beat;
					} else if (lanes[lane] == '2') {
						// A second start in an open lane is reported and the first hold is kept.
						if (holdStart[lane] >= 0) valid = ChartError("hold in lane " + lane + " at beat " + beat + " starts inside another");
						else {
							holdStart[lane] = beat;
							// Without a level a hold plays at every level, as the short CreateHoldNote gives.
							holdLevel[lane] = level < 0 ? 0 : level;
							holdLyrics[lane] = lyrics;
						}
					} else if (lanes[lane] == '3') {
						if (holdStart[lane] < 0) valid = ChartError("hold in lane " + lane + " ends at beat " + beat + " without a start");
						else {
							// A hold is written only once its end is read, which is why
							// WriteNotefield sorts holds later.
							CreateHold(lane, holdStart[lane], beat, holdLevel[lane], holdLyrics[lane]);
							holdStart[lane] = -1;
						}
					}
				}
			}
			// With quick false, each measure costs one frame.
			notelineList.Clear();
			measures++;
			if (!quick) yield return null;
			if (line == ";") break;
		}
		// A hold with no end is reported and never written.
		for (int lane = 0; lane < Notefield.notePanels; lane++)
			if (holdStart[lane] >= 0) valid = ChartError("hold in lane " + lane + " from beat " + holdStart[lane] + " never ends");
		totalMeasures = measures;
		// Counts individual hold notes, not holds, as counted on Notefield.
		totalNotes = Notefield.instance.noteCount + Notefield.instance.holdNoteCount;
		// A chart without levels gets them from the spacing of its notes.
		if (!levelsGiven) yield return StartCoroutine(AssignNoteDifficulty5());
		// Errors found among the notes withdraw selectability, but loaded is still set so waiters
		// continue.
		if (!valid) songInfo.selectable = false;
		songInfo.loaded = true;
	}
	
	/// <summary>
	/// Takes one header tag into songInfo and returns false when its value cannot be read. Tags
	/// named after a SongInfo field fill that field. #OFFSET is left alone outside preview, because
	/// RenderOptions.Start has already added the player's offset to the selected song's. Tags the
	/// game has no use for are skipped.
	/// </summary>
	public virtual bool ReadTag(string tag, string value, bool preview) {
		switch (tag) {
			// SetText replaces the builder's content in place and always succeeds.
			case "TITLE": return SetText(songInfo.title, value);
			case "SHORTTITLE": return SetText(songInfo.shortTitle, value);
			case "SUPERTITLE": return SetText(songInfo.supertitle, value);
			case "SUBTITLE": return SetText(songInfo.subtitle, value);
			case "ARTIST": return SetText(songInfo.artist, value);
			case "CREDIT": return SetText(songInfo.credit, value);
			case "EXTRACREDIT": return SetText(songInfo.extraCredit, value);
			case "COPYRIGHT": return SetText(songInfo.copyright, value);
			case "LYRICS": return SetText(songInfo.lyrics, value);
			case "COMPOSERS": return SetText(songInfo.composers, value);
			case "GENRE": return SetText(songInfo.genre, value);
			case "SUPERGENRE": return SetText(songInfo.superGenre, value);
			case "THEME": return SetText(songInfo.theme, value);
			case "BIO": return SetText(songInfo.bio, value);
			case "MUSIC": return SetText(songInfo.musicFileName, value);
			case "SAMPLEFILENAME": return SetText(songInfo.sampleFileName, value);
			case "BANNER": return SetText(songInfo.bannerFileName, value);
			case "CDTITLE": return SetText(songInfo.cdFileName, value);
			case "ITUNES": return SetText(songInfo.itunes, value);
			case "APPLEMUSIC": return SetText(songInfo.applemusic, value);
			case "AMAZON": return SetText(songInfo.amazon, value);
			case "SPOTIFY": return SetText(songInfo.spotify, value);
			case "BEATPORT": return SetText(songInfo.beatport, value);
			case "BANDCAMP": return SetText(songInfo.bandcamp, value);
			case "GOOGLEPLAYMUSIC": return SetText(songInfo.googleplaymusic, value);
			case "OFFSET": return !preview || ReadFloat(value, out songInfo.musicOffset);
			case "SAMPLESTART": return ReadFloat(value, out songInfo.sampleStart);
			case "SAMPLELENGTH": return ReadFloat(value, out songInfo.sampleLength);
			case "VIDEOOFFSET": return ReadFloat(value, out songInfo.videoOffset);
			// Str2Bool's result is taken as given, so these tags never fail.
			case "REQUIRESGOLD": songInfo.requiresGold = Helpers.Str2Bool(value); return true;
			case "MANUALDIFFICULTY": songInfo.manualDifficulty = Helpers.Str2Bool(value); return true;
			case "CREDITS": {
				int credits;
				if (!int.TryParse(value, out credits)) return false;
				songInfo.credits = credits;
				return true;
			}
			// Case is ignored. On failure Enum.TryParse leaves region at the enum's default value.
			case "REGION": return Enum.TryParse<Region>(value, true, out songInfo.region);
			case "CATEGORIES":
				// The list is replaced, not appended to.
				songInfo.categories.Clear();
				songInfo.categories.AddRange(SplitList(value));
				return true;
			// ReadIntList clears the list first, so a bad entry leaves it partly filled and
			// reports failure.
			case "DIFFSELECTIONS": return ReadIntList(value, songInfo.diffSelections);
			case "DIFFICULTIES": return ReadIntList(value, songInfo.diffDisplays);
			case "BPMS": {
				// "beat=bpm" rows; the first gives the opening tempo.
				List<string> rows = SplitList(value);
				if (rows.Count == 0) return false;
				float[,] bpms = new float[rows.Count, 2];
				for (int i = 0; i < rows.Count; i++) {
					string[] row = rows[i].Split('=');
					if (row.Length != 2 || !ReadFloat(row[0], out bpms[i, 0]) || !ReadFloat(row[1], out bpms[i, 1]) || bpms[i, 1] <= 0) return false;
				}
				// songInfo.bpms is only replaced when every row has been read.
				songInfo.bpms = bpms;
				songInfo.bpm = bpms[0, 1];
				return true;
			}
			case "EFFECTS": {
				// One "beat=command" a line; a command is the comma-separated list that
				// RenderOptions.DisplayEffects reads, so the lines, not commas, part the entries.
				SortedList<float, string> effects = new SortedList<float, string>();
				foreach (string line in value.Split('\n')) {
					string effect = line.Trim();
					if (effect.Length == 0) continue;
					int equals = effect.IndexOf('=');
					float beat;
					// For example, "16=zoom,fade" stores "zoom,fade" at beat 16. A second entry on
					// the same beat, or an empty command, fails the tag.
					if (equals < 0 || !ReadFloat(effect.Substring(0, equals), out beat) || effects.ContainsKey(beat) || effect.Substring(equals + 1).Trim().Length == 0) return false;
					effects.Add(beat, effect.Substring(equals + 1).Trim());
				}
				songInfo.effectList = effects;
				return true;
			}
			default: return true;
		}
	}
	
	/// <summary>
	/// A note row: five lane characters ('0' none, '1' tap, '2' hold start, '3' hold end), then
	/// optionally five digits giving the level 0-9 of the note above each, then optionally the
	/// lyrics shown on the notes that start on the row, each part after a space. For example
	/// "10020 30050 la" is a level-3 tap in lane 0 and a level-5 hold start in lane 3, both "la".
	/// </summary>
	public virtual bool ReadRow(string row, out string lanes, out string levels, out string lyrics) {
		// Every output is null when a row is rejected.
		lanes = null;
		levels = null;
		lyrics = null;
		// The first five characters must each be 0-3, and a sixth, if any, must be whitespace. For
		// example, "1002" and "10020x" are both rejected.
		if (row.Length < 5 || row.Substring(0, 5).Trim('0', '1', '2', '3').Length > 0 || (row.Length > 5 && !char.IsWhiteSpace(row[5]))) return false;
		lanes = row.Substring(0, 5);
		string rest = row.Substring(5).Trim();
		// Levels are taken only when the next token is exactly five digits; anything else, such as
		// "12", becomes part of the lyrics.
		if (rest.Length >= 5 && rest.Substring(0, 5).Trim('0', '1', '2', '3', '4', '5', '6', '7', '8', '9').Length == 0 && (rest.Length == 5 || char.IsWhiteSpace(rest[5]))) {
			levels = rest.Substring(0, 5);
			rest = rest.Substring(5).Trim();
		}
		// Lyrics are the rest of the row, inner spaces kept.
		if (rest.Length > 0) lyrics = rest;
		return true;
	}
	
	/// <summary>
	/// A hold from start to end: its opening hold note, one every Notefield.holdStep beats, and the
	/// last one on the end beat, with connectors spread over the gap between each pair. Only the
	/// opening note carries the lyrics.
	/// </summary>
	public virtual void CreateHold(int notetype, double start, double end, int notedifficulty, string lyrics) {
		// The opening note must come first, since it becomes the lane's holdParent that the later
		// notes and connectors link to.
		CreateHoldNote(notetype, start, true, notedifficulty, false, lyrics);
		double from = start;
		// For example, start 2, end 3 and a step of 0.25 give hold notes at 2, 2.25, 2.5, 2.75 and
		// 3, with connectors over each of the four gaps. The 0.0001 margin keeps a step that lands
		// on the end from adding a second end note.
		for (double at = start + Notefield.holdStep; at < end - 0.0001; at += Notefield.holdStep) {
			CreateHoldConnectors(notetype, from, at);
			CreateHoldNote(notetype, at, false, notedifficulty, false, null);
			from = at;
		}
		CreateHoldConnectors(notetype, from, end);
		CreateHoldNote(notetype, end, false, notedifficulty, true, null);
	}
	
	/// <summary>
	/// numConnectorsPerHoldPair connectors evenly over from..to, each told the beats of the whole
	/// gap (RenderOptions.UpdateConnectorDisplay divides that by the connector count).
	/// </summary>
	public virtual void CreateHoldConnectors(int notetype, double from, double to) {
		// For example, a gap from 2 to 2.25 with 3 connectors places them at 2, 2.083 and 2.167,
		// each told 0.25. A count of zero places none.
		int count = (int)Notefield.instance.numConnectorsPerHoldPair;
		for (int c = 0; c < count; c++)
			CreateHoldConnector(notetype, from + (to - from) * c / count, (float)(to - from), null);
	}
	
	/// <summary>
	/// Finishes the note field that ReadFile wrote, for play. Holds and connectors are put in time
	/// order like the taps already are: a hold is written when its end is read, so a long hold
	/// would otherwise follow shorter ones that start after it. The difficulty lists are the song's
	/// when the chart gives them, else those that CalculateDifficulty2 worked out. The hold notes per
	/// second follow the opening tempo.
	/// </summary>
	public virtual IEnumerator WriteNotefield() {
		// Sorts by the time NoteComparer defines.
		NoteComparer byTime = new NoteComparer();
		Notefield.holdInfo.Sort(byTime);
		Notefield.connectInfo.Sort(byTime);
		// Created notes keep their creation order as index, so indices are set again to match the
		// sorted positions.
		for (int i = 0; i < Notefield.holdInfo.Count; i++) Notefield.holdInfo[i].com.index = i;
		for (int i = 0; i < Notefield.connectInfo.Count; i++) Notefield.connectInfo[i].com.index = i;
		// When the song gives no difficulty lists, the ones CalculateDifficulty2 left on Notefield
		// stay.
		if (song.diffSelections.Count > 0) {
			Notefield.instance.diffSelections.Clear();
			Notefield.instance.diffSelections.AddRange(song.diffSelections);
			Notefield.instance.diffDisplay.Clear();
			Notefield.instance.diffDisplay.AddRange(song.diffDisplays);
		}
		// For example, 4 hold notes per beat at 120 bpm gives 8 per second; this uses the opening
		// tempo of `song`.
		Notefield.instance.holdNotesPerSecond = Notefield.instance.holdNotesPerBeat * song.bpm / 60;
		yield break;
	}
	
	/// <summary>
	/// Logs the problem and returns false, so callers write valid = ChartError(...). Nothing here
	/// sets valid back to true after that.
	/// </summary>
	private bool ChartError(string what) {
		Debug.LogWarning("TranslateSM | ReadFile | " + songFile + ": cannot read " + what);
		return false;
	}
	
	/// <summary>
	/// Trims a line and drops a comment: a whole line from "//" in the header, where store links
	/// hold "//", and anything from "//" among the notes.
	/// </summary>
	private static string ChartLine(string line, bool notes) {
		line = line.Trim();
		int comment = line.IndexOf("//");
		if (comment == 0 || (notes && comment > 0)) line = line.Substring(0, comment).Trim();
		return line;
	}
	
	private static bool SetText(StringBuilder field, string value) {
		field.Length = 0;
		field.Append(value);
		return true;
	}
	
	/// <summary>
	/// Uses the invariant culture, so "1.5" is read the same on any system. On failure TryParse
	/// sets the result to 0.
	/// </summary>
	private static bool ReadFloat(string text, out float result) {
		return float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
	}
	
	/// <summary>
	/// Entries parted by commas or line breaks, trimmed, empty ones left out.
	/// </summary>
	private static List<string> SplitList(string value) {
		List<string> entries = new List<string>();
		foreach (string entry in value.Split(',', '\n'))
			if (entry.Trim().Length > 0) entries.Add(entry.Trim());
		return entries;
	}
	
	private static bool ReadIntList(string value, List<int> list) {
		list.Clear();
		foreach (string entry in SplitList(value)) {
			int number;
			if (!int.TryParse(entry, out number)) return false;
			list.Add(number);
		}
		return true;
	}
	public virtual void WriteFile(string file, float tension) { 
		StreamWriter sw = File.CreateText(file);
		sw.Close();
	}
	
	/// <summary>
	/// Returns the first line of the file, null when the file is empty, or the fixed text when the
	/// file does not exist.
	/// </summary>
	public virtual string ReadLineFromFile(string file) {
		string songline;
		if (File.Exists(file))
		{
			
			StreamReader sr = File.OpenText(file);
			string input=null;
			input = sr.ReadLine();
			sr.Close();
			songline = input;
		}
		else songline = "No information for this track.";
		return songline;
	}
	#endregion
	
	/// <summary>
	/// Narrows the value to float and compares it with 0 using Mathf.Approximately.
	/// </summary>
	public virtual bool ApproximateEqualZero(double input1) {
	  if (Mathf.Approximately((float)input1, 0))
	    return true;
	  else return false;
	}
	
	/// <summary>
	/// A tap with no level (-1) and no lyrics.
	/// </summary>
	public virtual void CreateNote(int notetype, double notetime) {
	  StartCoroutine(CreateNote(notetype, notetime, -1, null));
	}

	/// <summary>
	/// True when the beat lies within 0.0001 of a multiple of the grid. For example, 1.5 fits 0.5
	/// but not 1/3, where the distance is about 0.167.
	/// </summary>
	private bool FitsGrid(double beat, double grid) {
	  double remainder = beat % grid;
	  return Math.Min(remainder, grid - remainder) < 0.0001;
	}
	public virtual IEnumerator CreateNote(int notetype, double notetime, int notedifficulty, string lyrics) {
	
		// The half-beat test is exact, so beat 1.25 is dropped while 1.5 is kept.
		if (GlobalVars.instance.beatNotesOnly && notetime%0.5f!=0)
			yield break;
		NoteInfo info = new NoteInfo();
		info.trans = null;
		info.com= null;
		Note noteCom=null;
		noteCom = (Note)((GameObject)Instantiate(Assets.instance.notePrefab, Notefield.instance.notePanelPosition[notetype], Quaternion.Euler(Notefield.instance.notePanelRotation))).GetComponent(typeof(Note));
		
		noteCom.spinningNotes = GlobalVars.instance.spinningNotes;
		
		info.com = noteCom;
		// The note's position in noteInfo, read before it is added.
		noteCom.index = Notefield.noteInfo.Count;
		noteCom.lyrics = lyrics;
		info.trans = noteCom.transform;
		info.trans.parent = notesContainer.transform;
		noteCom.firstPosition = Notefield.instance.notePanelPosition[notetype];
		noteCom.firstRotation = Quaternion.Euler(Notefield.instance.notePanelRotation);
		Notefield.instance.noteCount = Notefield.instance.noteCount + 1;
		
		
		// A level-d note counts once in diffArray[d] and once in diffNoteCount for d and every
		// higher level, since it is played at those too. A level outside 0-9, such as -1, skips
		// this.
		if(notedifficulty>=0 && notedifficulty<=9) {
			noteCom.appearsInDifficulty = notedifficulty;
			Notefield.instance.diffArray[notedifficulty]++;
			for (int nd = Notefield.instance.diffNoteCount.Count-1; nd >= notedifficulty; nd--)
				Notefield.instance.diffNoteCount[nd]++;
		}
		noteCom.noteType = notetype;
		noteCom.wasType = notetype;
		noteCom.existOnBeat = (float)notetime;
		// A tap on exactly the previous tap's beat forms a chord, and both notes are marked multi.
		// The counter goes from 0 straight to 2 for the first pair, then 3 for a third note.
		if (notetime == lastBeat) {
			if(multiHitCounter==0)
				multiHitCounter = 1;
			multiHitCounter++;
			noteCom.multi = true;
			if(Notefield.noteInfo.Count>0)
				Notefield.noteInfo[Notefield.noteInfo.Count-1].com.multi = true;
			// Adjacent lanes within a chord are marked as a mash on both notes.
			if (notetype==(lastNoteType+1) || notetype==(lastNoteType-1)) {
				noteCom.mash = true;
				if(Notefield.noteInfo.Count>0)
					Notefield.noteInfo[Notefield.noteInfo.Count-1].com.mash = true;
			}
		}else{
			noteCom.multi = false;
			// The first tap after a chord thins that chord under the options: noTwoHits applies to
			// any chord, noThreeHits only to chords of three or more. Starting from the chord's
			// floored beat, the loop walks back from the newest note and disables those whose lane
			// number divides that beat. It stops once few enough notes remain, and otherwise
			// retries with the next beat. For example, lanes 1, 2 and 3 at beat 4 with
			// noThreeHits: lane 3 is kept, lane 2 is disabled, and with two left it stops.
			if (multiHitCounter > 0)
			  if (GlobalVars.instance.noThreeHits && multiHitCounter > 2 || GlobalVars.instance.noTwoHits) {
				    double baseBeat = Math.Floor(Notefield.noteInfo[Notefield.noteInfo.Count-1].com.existOnBeat);
				    int notesDisabled = 0;
				    for (int mh=0; mh<multiHitCounter; mh++) {
				      if (((baseBeat) % (double)Notefield.noteInfo[Notefield.noteInfo.Count-(mh+1)].com.noteType)==0 && !Notefield.noteInfo[Notefield.noteInfo.Count-(mh+1)].com.disabled) {
				          Notefield.noteInfo[Notefield.noteInfo.Count-(mh+1)].com.DisableNote();
				          notesDisabled++;
				      }
				      if (!GlobalVars.instance.noTwoHits && GlobalVars.instance.noThreeHits && multiHitCounter-notesDisabled < 3) {
				          break;
				      }
				      if (GlobalVars.instance.noTwoHits && (multiHitCounter-notesDisabled < 2)) {
				          break;
				      }
				      // After a full pass that left too many notes, baseBeat moves on and mh
				      // restarts at 0 once the loop increments it.
				      if (mh ==multiHitCounter -1)
				        if (!GlobalVars.instance.noTwoHits && GlobalVars.instance.noThreeHits && (multiHitCounter-notesDisabled) > 2 || GlobalVars.instance.noTwoHits && (multiHitCounter-notesDisabled) > 1) {
				            baseBeat += 1;
				            mh = -1;
				        } 
				    }
			    }
			multiHitCounter=0;
		}
		noteCom.measure = measures;
		noteCom.existOnSec = (float)GetNoteTime(notetime);
		info.trans.gameObject.name = "Note #" + (Notefield.instance.noteCount - 1) + " [" + notetype + "t] {" + notedifficulty + "d} @ " + notetime.ToString("F3") + "b (" + GetNoteTime(notetime).ToString("F3") + "s)";
		// A gap longer than one beat adds its seconds past lastBeat+1 to totalPauseSecs. For
		// example, at a constant 120 bpm, a tap at beat 8 after one at 4 adds 4 - 2.5 = 1.5 s.
		if (!(notetime <= lastBeat + 1)){
			double lastSecPlus=GetNoteTime(lastBeat+1);
			Notefield.instance.totalPauseSecs += noteCom.existOnSec - lastSecPlus;
		}
		Notefield.noteInfo.Add(info);
		// The coarsest grid the beat fits gives its snap: 4 for whole beats, 8 for halves, up to
		// 192 for 1/48, with 64 when none fits. For example, beat 2.75 first fits quarters and
		// gets 16.
		if (FitsGrid(notetime, timing[2])) noteCom.timing = 4;
		else if (FitsGrid(notetime, timing[3])) noteCom.timing = 8;
		else if (FitsGrid(notetime, timing[4])) noteCom.timing = 12;
		else if (FitsGrid(notetime, timing[5])) noteCom.timing = 16;
		else if (FitsGrid(notetime, timing[6])) noteCom.timing = 24;
		else if (FitsGrid(notetime, timing[7])) noteCom.timing = 32;
		else if (FitsGrid(notetime, timing[8])) noteCom.timing = 48;
		else if (FitsGrid(notetime, timing[9])) noteCom.timing = 64;
		else if (FitsGrid(notetime, timing[10])) noteCom.timing = 96;
		else if (FitsGrid(notetime, timing[11])) noteCom.timing = 128;
		else if (FitsGrid(notetime, timing[12])) noteCom.timing = 192;
		else noteCom.timing = 64;
		noteCom.SetFixedColors();
		// A firstNote of 0 stands for not yet set.
		if (notetime < Notefield.instance.firstNote || Notefield.instance.firstNote == 0) {
		  Notefield.instance.firstNote = notetime;
		  Notefield.instance.firstNoteSec = GetNoteTime(notetime);
		}
		// Taps arrive in beat order, so the latest tap is always the last note so far.
		Notefield.instance.lastNote = notetime;
		Notefield.instance.lastNoteSec = GetNoteTime(notetime);
		lastNoteType = notetype;
		// The only yield, at the end, so everything above runs as soon as the coroutine starts.
		yield return null;
	}

	/// <summary>
	/// Needs the lane's opening hold note already set in holdParent; it links to that note and
	/// copies its level. connectStep is the beat length of the whole gap the connector belongs to.
	/// </summary>
	public virtual void CreateHoldConnector(int notetype, double notetime, float connectStep, string lyrics) {
		NoteInfo info = new NoteInfo();
		info.trans = null;
		info.com = null;
		Note noteCom=null;
		noteCom = (Note)((GameObject)Instantiate(Assets.instance.noteHoldConnectorPrefab, Notefield.instance.notePanelPosition[notetype], Quaternion.Euler(Notefield.instance.notePanelRotation))).GetComponent(typeof(Note));
		noteCom.lyrics = lyrics;
		info.com = noteCom;
		info.com.connectStep = connectStep;
		info.trans = noteCom.transform;
		noteCom.index = Notefield.connectInfo.Count;
		noteCom.firstPosition = Notefield.instance.notePanelPosition[notetype];
		noteCom.firstRotation = Quaternion.Euler(Notefield.instance.notePanelRotation);
		info.trans.parent = notesContainer.transform;
		noteCom.holdParent = holdParent[notetype];
		noteCom.appearsInDifficulty = noteCom.holdParent.appearsInDifficulty;
		noteCom.existOnBeat = (float)notetime;
		noteCom.existOnSec = (float)GetNoteTime(notetime);
		info.trans.gameObject.name = "Connector #" + (Notefield.connectInfo.Count) + " [" + notetype + "t] @ " + notetime.ToString("F3") + "b (" + GetNoteTime(notetime).ToString("F3") + "s) Parent: " + noteCom.holdParent.name;
		Notefield.connectInfo.Add(info);
		noteCom.noteType = notetype;
		noteCom.wasType = notetype;
		noteCom.SetFixedColors();
	}

	/// <summary>
	/// A hold note that plays at every level (level 0) and carries no lyrics.
	/// </summary>
	public virtual void CreateHoldNote(int notetype, double notetime, bool noteparent, bool lastHold) {
	 CreateHoldNote(notetype, notetime, noteparent, 0, lastHold, null);
	}

	public virtual void CreateHoldNote(int notetype, double notetime, bool noteparent, int notedifficulty, bool lastHold, string lyrics) {
		NoteInfo info = new NoteInfo();
		info.trans = null;
		info.com = null;
		Note noteCom=null;
		noteCom = (Note)((GameObject)Instantiate(Assets.instance.noteHoldPrefab, Notefield.instance.notePanelPosition[notetype], Quaternion.Euler(Notefield.instance.notePanelRotation))).GetComponent(typeof(Note));
		info.com = noteCom;
		info.trans = noteCom.transform;
		noteCom.lyrics = lyrics;
		noteCom.index = Notefield.holdInfo.Count;
		noteCom.firstPosition = Notefield.instance.notePanelPosition[notetype];
		noteCom.firstRotation = Quaternion.Euler(Notefield.instance.notePanelRotation);
		info.trans.parent = notesContainer.transform;
		Notefield.instance.holdNoteCount = Notefield.instance.holdNoteCount + 1;
		// The opening note becomes the lane's parent; every later note takes the parent's level,
		// whatever level was passed in.
		if (noteparent)
			holdParent[notetype] = noteCom;
		else {
			noteCom.holdParent = holdParent[notetype];
			notedifficulty=(int)noteCom.holdParent.appearsInDifficulty;
		}
		noteCom.firstHold = noteparent;
		noteCom.lastHold = lastHold;
		// Counted per hold note, in the same cumulative way CreateNote counts taps.
		if(notedifficulty>=0 && notedifficulty<=9) {
			noteCom.appearsInDifficulty = notedifficulty;
			Notefield.instance.holdDiffArrayCount[notedifficulty]++;
			for (int hnd = Notefield.instance.holdDiffNoteCount.Count-1; hnd >= notedifficulty; hnd--)
				Notefield.instance.holdDiffNoteCount[hnd]++;
		}
		noteCom.existOnBeat = (float)notetime;
		noteCom.existOnSec = (float)GetNoteTime(notetime);
		info.trans.gameObject.name = "Hold #" + (Notefield.holdInfo.Count) + " [" + notetype + "t] {" + notedifficulty + "d} @ " + notetime.ToString("F3") + "b (" + GetNoteTime(notetime).ToString("F3") + "s)";
		Notefield.holdInfo.Add(info);
		noteCom.noteType = notetype;
		noteCom.wasType = notetype;
		noteCom.SetFixedColors();
		if (notetime < Notefield.instance.firstNote || Notefield.instance.firstNote == 0) {
		  Notefield.instance.firstNote = notetime;
		  Notefield.instance.firstNoteSec = GetNoteTime(notetime);
		}
		// Compared rather than simply assigned, because a hold is written at its end with earlier
		// beats among its notes.
		if (Notefield.instance.lastNote < notetime || Notefield.instance.lastNote == 0) {
		  Notefield.instance.lastNote = notetime;
		  Notefield.instance.lastNoteSec = GetNoteTime(notetime);
		}
	}

	/// <summary>
	/// Walks the grids from coarse to fine, keeps the one the beat lies nearest to (only a distance
	/// under 1 counts), stops at the first within 0.0001, and rounds the beat to that grid. For
	/// example, 1.5 first fits timing[3] = 0.5, so the search stops there and returns 1.5.
	/// </summary>
	public virtual double SnapTiming(double beats) {
		double diffOld = 1;  //diff scale is 0-0.5;
		int tempTimingIndex=0;

		for(int i = 0;i < timing.Length;i++) 
		{ 
			double remainder = beats % timing[i];
			double diff = Math.Min(remainder,timing[i]-remainder);
			if(diff < diffOld)
			{
				diffOld = diff;
				tempTimingIndex = i;
			}

			if(diff < 0.0001f)
				break;
		}

		return Math.Round((beats / timing[tempTimingIndex]))*timing[tempTimingIndex];
	}
	
	/// <summary>
	/// The same search as SnapTiming, but it returns the grid index, and one beat is subtracted
	/// first. For example, beat 4 becomes 3, whose distance to the 4- and 2-beat grids is 1 and so
	/// does not count, giving index 2; beat 5 becomes 4 and gives index 0.
	/// </summary>
	public virtual int GetTiming(float beats) {
	
		double diffOld = 1;  //diff scale is 0-0.5;
		int tempTimingIndex=0;
		beats-=1;
		for(int i = 0;i < timing.Length;i++) 
		{ 
			double remainder = beats % timing[i];
			double diff = Math.Min(remainder,timing[i]-remainder);
			if(diff < diffOld)
			{
				diffOld = diff;
				tempTimingIndex = i;
			}

			if(diff < 0.0001)
				break;
		}

		return tempTimingIndex;
	}
	
	/// <summary>
	/// The search of SnapTiming without the subtraction, true when the chosen index equals tyming.
	/// </summary>
	public virtual bool CompareTiming(float beats, int tyming) {
	  double diffOld = 1;
	
	  int tempTimingIndex=0;
	
	  for(int i = 0;i < timing.Length;i++) 
	  { 
	    double remainder = beats % timing[i];
	    double diff = Math.Min(remainder,timing[i]-remainder);
	    if(diff < diffOld)
	    {
	      diffOld = diff;
	      tempTimingIndex = i;
	    }
	
	    if(diff < 0.0001f)
	      break;
	  }
	  if (tempTimingIndex == tyming)
	    return true;
	  else
	    return false;
	}

	/// <summary>
	/// Adds the time of each tempo segment that begins before the beat, then the remaining beats at
	/// the tempo then in effect. Row 0's tempo is taken from beat 0. For example, with rows {0,120}
	/// and {8,60}, beat 10 takes 8/2 + 2/1 = 6 s. Length/2 is the row count, since each row has two
	/// columns.
	/// </summary>
	public virtual double GetNoteTime(double fBeat) {
		double fTime = (float)0;
		double fCurBPS = song.bpms[0, 1];
		double fLastTime = 0;

		for (var i = 1; i < song.bpms.Length / 2; ++i) {
			if (song.bpms[i, 0] < fBeat) {
				fTime += (song.bpms[i, 0] - fLastTime) / (fCurBPS / 60f);
			}else
			  break;
			fCurBPS = song.bpms[i, 1];
			fLastTime = song.bpms[i, 0];
		}
		fTime += (fBeat - fLastTime) / (fCurBPS / 60f);

		return fTime;
	}

	/// <summary>
	/// The inverse of GetNoteTime: it finds the last segment that starts before fSec and converts
	/// the remaining seconds at that tempo. For example, with rows {0,120} and {8,60}, 6 s gives 8
	/// + 2*1 = beat 10.
	/// </summary>
	public virtual double GetNoteBeat(double fSec) {
		double fTBeat = (float)0;
		double fCurBirdPerSecond = song.bpms[0, 1];
		double fCurDisruptedTime =0;
		double fCurSegBeginBeat = 0;
		double fCurSegStartTime = 0;

		for (int i = 1; i < song.bpms.Length / 2; ++i) {
			fCurDisruptedTime += (song.bpms[i, 0] - fCurSegBeginBeat) / (fCurBirdPerSecond / 60f);
			if (fCurDisruptedTime < fSec) {
				fCurSegStartTime = fCurDisruptedTime;
			} else break;

			fCurBirdPerSecond = song.bpms[i, 1];
			fCurSegBeginBeat = song.bpms[i, 0];
		}

		double tailTime = fSec - fCurSegStartTime;

		fTBeat = fCurSegBeginBeat + tailTime * (fCurBirdPerSecond / 60f);

		return fTBeat;
	}
	
	/// <summary>
	/// The tempo of the last row, in table order, whose beat is at or before noteBeat, or the
	/// opening bpm when the table has a single row.
	/// </summary>
	public virtual float GetBPM(double noteBeat) {
		float noteBPM;
		noteBPM = song.bpm;
		if (song.bpms.Length>2)
		for (int i = 1; i < song.bpms.Length / 2; ++i) {
			if (noteBeat >= song.bpms[i, 0])
			  noteBPM = (float)song.bpms[i, 1];
		}
		return noteBPM;
	}
	/// <summary>
	/// The tempo at the i-th tap in noteInfo.
	/// </summary>
	public virtual float GetBPM(int i) {
	  return GetBPM((double)Notefield.noteInfo[i].com.existOnBeat);
	}
	
	/// <summary>
	/// Rates taps only; hold notes keep the levels their holds were created with. For each tap i,
	/// the window holds the earlier taps within timing[0] (4) seconds of it, and note i itself is
	/// excluded. Each window note is raised to its snap's weight, and notes that never rise above
	/// the window's lowest weight are marked -1. The final levels are then tallied into diffArray
	/// and the cumulative diffNoteCount.
	/// </summary>
	public virtual IEnumerator AssignNoteDifficulty5() {
		int final=1;
		int tmpWindow=0;
		Vector2 window=new Vector2(0, 0);
		noteMinimumDifficulty.Clear();
		for (int i = 0; i < Notefield.noteInfo.Count; i++) {
			noteMinimumDifficulty.Add(0);
			Notefield.noteInfo[i].com.appearsInDifficulty=0;
		}
		yield return null;
		for (int i = 0; i < Notefield.noteInfo.Count; i++) {
			window = new Vector2(Notefield.noteInfo[tmpWindow].com.existOnSec, Notefield.noteInfo[i].com.existOnSec);
			// Drops notes from the front until the span in seconds is at most 4, but never past i.
			while (window.y-window.x > 1 * timing[0]) {
				if (tmpWindow >= i) break;
				tmpWindow++;
				window.x=Notefield.noteInfo[tmpWindow].com.existOnSec;
			}
			// Counts the window's notes per GetTiming index.
			for (int c = 0; c < timingNotecount.Length; c++)
				timingNotecount[c] = 0;
			float compensateDiscardedNotes = -1;
			for (int j = tmpWindow; j < i; j++) {
				int snap = GetTiming(Notefield.noteInfo[j].com.existOnBeat);
				for (int timingSearch = 0; timingSearch < timing.Length; timingSearch++) {
					if(snap!=timingSearch)
						continue;
					timingNotecount[timingSearch]++;
					compensateDiscardedNotes=Notefield.noteInfo[j].com.existOnBeat;
					break;
				}
			}
			for (int c = 0; c < timingDifficulty.Length; c++)
				timingDifficulty[c] = 0;
			// The weight is (index+1) * noteDiscount * count, scaled for some indices. For
			// example, 3 notes at index 3 weigh 4*2*3 = 24, and 2 at index 4 weigh 5*2*2*0.5 = 10.
			for (int timingSearch = 0; timingSearch < timing.Length; timingSearch++) {	
				timingDifficulty[timingSearch] = (timingSearch+1)*noteDiscount;
				timingDifficulty[timingSearch] *= (float)(timingNotecount[timingSearch]);
				if (timingSearch == 4 || timingSearch == 6 || timingSearch == 8)
					timingDifficulty[timingSearch] *= offNoteDiscount;
				else if (timingSearch == 5 || timingSearch == 7 || timingSearch == 9)
					timingDifficulty[timingSearch] *= fastNoteDiscount;
			}
			
			float multiplier=1;
			float previousBeats=0;
			int currenttmpWindow=0;
			for (int j = tmpWindow; j < i; j++) {
				var searchProp = Notefield.noteInfo[j].com;
				int snap = GetTiming(searchProp.existOnBeat);
				for (int timingSearch = 0; timingSearch < timing.Length; timingSearch++) {
					if (snap!=timingSearch)
						continue;
					float timedDif = timingDifficulty[timingSearch];
					float timeBetween = searchProp.existOnBeat-previousBeats;
					// Chord notes at even positions in noteInfo count multiNoteDiscount times as
					// heavy.
					if (searchProp.multi && j%2==0)
						timedDif *= multiNoteDiscount;
					timedDif=Mathf.FloorToInt((float)timedDif);
					// A note's level only ever rises within this pass, to the largest weight any
					// window gave it.
					if (searchProp.appearsInDifficulty<timedDif)
						searchProp.appearsInDifficulty=timedDif;
					// final ends one above the highest level over 1, or stays 1, so the lists
					// below have a slot for every level.
					if (timedDif>final)
						final=(int)timedDif+1;
					if (timedDif>int.MaxValue)
						timedDif=int.MaxValue;
					timedDif=Mathf.FloorToInt((float)timedDif);
					// Keeps the lowest weight this note received in any window.
					if (noteMinimumDifficulty[j]==0||timedDif<noteMinimumDifficulty[j])
						noteMinimumDifficulty[j]=(int)timedDif;
					// The first note of the window sets this, so it ends as the window's lowest
					// weight.
					if (j==tmpWindow||timedDif<currenttmpWindow)
						currenttmpWindow=(int)timedDif;
					if (searchProp.appearsInDifficulty!=-1) {
						if (timedDif==-1||searchProp.appearsInDifficulty<timedDif)
							searchProp.appearsInDifficulty=timedDif;
					}
					if (timedDif>final)
						final=(int)timedDif;
					previousBeats=searchProp.existOnBeat;
					break;
				}
			}
			// Such a note is counted at level 0 below unless a later window raises it again.
			for (int j = tmpWindow; j < i; j++)
				if (noteMinimumDifficulty[j]<=currenttmpWindow) Notefield.noteInfo[j].com.appearsInDifficulty=-1;
		}
		yield return null;
		Notefield.instance.diffArray.Clear();
		Notefield.instance.diffNoteCount.Clear();
		// Both lists are rebuilt with final+1 zero slots.
		for (int j=0; j<final+1; j++) {
			Notefield.instance.diffArray.Add(0);
			Notefield.instance.diffNoteCount.Add(0);
		}
		yield return null;
		int previ=0;
		int currentDiff=0;
		for (int i=0; i<Notefield.noteInfo.Count; i++) {
			currentDiff=(int)Notefield.noteInfo[i].com.appearsInDifficulty;
			// Notes marked -1 are counted at level 0.
			if (currentDiff<0)currentDiff=0;
			Notefield.instance.diffArray[currentDiff]++;
		}
		yield return null;
		// Running total: diffNoteCount[i] is the number of taps at level i or below. For example,
		// diffArray {3,0,2} gives {3,3,5}.
		for (int i=0; i<Notefield.instance.diffArray.Count; Notefield.instance.diffNoteCount[i] = previ, i++) previ+=Notefield.instance.diffArray[i];
		yield return null;
		for (int i=0; i<Notefield.noteInfo.Count; i++) {
			Notefield.noteInfo[i].com.appearsInDifficulty = Notefield.noteInfo[i].com.appearsInDifficulty;
			// Every tap's GameObject is deactivated.
			Notefield.noteInfo[i].trans.gameObject.SetActive(false);
		}
		// Runs once the counts above are in place; WriteNotefield later uses its lists when the
		// song gives none.
		Notefield.instance.CalculateDifficulty2();
	}
	
	/// <summary>
	/// Snaps the beat, finds its grid index, and counts how many grid steps into the beat it lies,
	/// then tests that position per grid. For example, 2.75 snaps to quarters (index 5), lies 3
	/// steps in, and 3 % 4 == 3 gives true; 2.5 gives index 3 and 1 step, so false.
	/// </summary>
	public virtual bool IsSecondNote(double beat) {
		float oldBeat = 1;
		float timingSlice;
		int interval;
		int noteTiming;

		beat = SnapTiming(beat);
		noteTiming = GetTiming((float)beat);
		timingSlice = (float) timing[noteTiming];
		oldBeat = (float)(beat % 1.0f);
		interval = (int)(oldBeat / timingSlice);
	
		switch (noteTiming) {
			case 0: return (beat % 2 != 0) ? false : true;
			case 2: if ((interval % 3)==2) return true; else return false;
			case 4: if ((interval % 3)==2)return true; else return false;
			case 6: if ((interval % 3)==2) return true; else return false;
			default: return (interval % 4 != 3) ? false : true;
		}
	}
	
}	

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The note field: the chart that TranslateSM reads (the noteInfo, holdInfo and connectInfo lists,
/// each in time order once WriteNotefield has run), the chosen difficulty, and the lane geometry
/// that the scene gives. The chart and difficulty state are static, so they outlive the scene; the
/// geometry and the per-song counts live on the instance.
/// </summary>
[System.Serializable]
public class Notefield : MonoBehaviour {

	[System.NonSerialized]
	public static Notefield instance;

	// Chart
	[System.NonSerialized]
	public static List<NoteInfo> noteInfo = new List<NoteInfo>();
	[System.NonSerialized]
	public static List<NoteInfo> holdInfo = new List<NoteInfo>();
	[System.NonSerialized]
	public static List<NoteInfo> connectInfo = new List<NoteInfo>();
	[System.NonSerialized]
	public static int notePanels = 5;

	// Difficulty. currentDifficulty is a note level (a note plays when its appearsInDifficulty is at
	// or below it); currentDifficultyDisplayed is the number shown for it.
	[System.NonSerialized]
	public static int currentDifficulty = 0;
	[System.NonSerialized]
	public static int currentDifficultyDisplayed = 0;
	[System.NonSerialized]
	public static int lastDifficulty = 0;
	[System.NonSerialized]
	public static bool beginnerMode = false;
	[System.NonSerialized]
	public static bool proMode = false;

	// Last judged note
	[System.NonSerialized]
	public static int lastNoteID = 0;
	[System.NonSerialized]
	public static int lastNoteButtonID = 0;
	[System.NonSerialized]
	public static double lastNoteTiming = 0;

	// Per lane: the beat of the last note, hold and connector kept, and the last hold parent
	[System.NonSerialized]
	public static float[] lastNoteTime = new float[notePanels];
	[System.NonSerialized]
	public static float[] lastHoldTime = new float[notePanels];
	[System.NonSerialized]
	public static float[] lastConnectorTime = new float[notePanels];
	[System.NonSerialized]
	public static Note[] lastHoldParent = new Note[notePanels];

	// Beats between the hold notes of a hold, and the beats that the connectors between two hold
	// notes span together; TranslateSM sets both from holdNotesPerBeat.
	[System.NonSerialized]
	public static double holdStep = 0.25;
	[System.NonSerialized]
	public static float connectStep = 0.25f;

	// Scene data. The values below stand in for the scene's, which is not part of this code: a
	// plain row of 5 lanes one unit apart, 6 difficulty bands, and neutral scales and rates.
	public Transform[] receptorTransforms = new Transform[notePanels];
	public Material receptorMaterial;
	public Vector3 receptorPanelRotation;
	public Material[] laneDynamicMaterials = new Material[notePanels];
	public Vector3[] notePanelPosition = new Vector3[] { new Vector3(0, 0, -2), new Vector3(0, 0, -1), new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 0, 2) };
	public Vector3[] notePanelPositionInitial = new Vector3[] { new Vector3(0, 0, -2), new Vector3(0, 0, -1), new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 0, 2) };
	public Vector3[] notePanelPositionBeginner = new Vector3[] { new Vector3(0, 0, -2), new Vector3(0, 0, 0), new Vector3(0, 0, 2) };
	public Vector3 notePanelRotation;
	public Vector3 notePanelRotationInitial;
	public float notePanelScaleMini = 1;
	public float notePanelScaleBeginner = 1;
	public int[] difficultyThresholds = new int[] { 0, 10, 20, 30, 40, 50 };
	public string[] difficultyNames = new string[] { "Easy", "Normal", "Hard", "Expert", "Master", "Extreme" };
	public string[] difficultyNamesShort = new string[] { "EZ", "NM", "HD", "EX", "MS", "XT" };
	public string difficultyBeginnerName = "Beginner";
	public string difficultyProName = "Pro";
	public float holdNotesPerBeat = 4;
	public int realHoldNoteEvery = 1;
	public float numConnectorsPerHoldPair = 1;
	public float secsPerRevolution = 8;

	// Per song, filled by TranslateSM
	public List<int> diffArray = new List<int>();
	public List<int> diffNoteCount = new List<int>();
	public List<int> holdDiffArrayCount = new List<int>();
	public List<int> holdDiffNoteCount = new List<int>();
	public List<int> diffSelections = new List<int>();
	public List<int> diffDisplay = new List<int>();
	public int noteCount = 0;
	public int holdNoteCount = 0;
	public double firstNote = 0;
	public double firstNoteSec = 0;
	public double lastNote = 0;
	public double lastNoteSec = 0;
	public double totalPauseSecs = 0;
	public float holdNotesPerSecond = 1;

	// Index of the first note, hold and connector that has not yet passed the hit line
	public int nextNoteID = 0;
	public int nextHoldID = 0;
	public int nextConnectorID = 0;

	public virtual void Awake() {
		instance = this;
	}

	public virtual void OnDestroy() {
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Empties the chart and its counts. The per-level counts come back as ten zeros, one for each
	/// note level 0 to 9 that a chart can give, since CreateNote and CreateHoldNote count into them.
	/// </summary>
	public virtual void Clear() {
		noteInfo.Clear();
		holdInfo.Clear();
		connectInfo.Clear();
		lastHoldParent = new Note[notePanels];
		diffArray.Clear();
		diffNoteCount.Clear();
		holdDiffArrayCount.Clear();
		holdDiffNoteCount.Clear();
		for (int i = 0; i < 10; i++) {
			diffArray.Add(0);
			diffNoteCount.Add(0);
			holdDiffArrayCount.Add(0);
			holdDiffNoteCount.Add(0);
		}
		diffSelections.Clear();
		diffDisplay.Clear();
		noteCount = 0;
		holdNoteCount = 0;
		firstNote = 0;
		firstNoteSec = 0;
		lastNote = 0;
		lastNoteSec = 0;
		totalPauseSecs = 0;
		nextNoteID = 0;
		nextHoldID = 0;
		nextConnectorID = 0;
	}

	/// <summary>
	/// Called once for each item as it passes the hit line. The lists are in time order, so the next
	/// ID moves on to the item after it; an item passing out of order never moves it back.
	/// </summary>
	public virtual void IncrementNotesPassed(noteform form, int index) {
		if (form == noteform.note) {
			if (index >= nextNoteID) nextNoteID = index + 1;
		} else if (form == noteform.hold) {
			if (index >= nextHoldID) nextHoldID = index + 1;
		} else if (form == noteform.connector) {
			if (index >= nextConnectorID) nextConnectorID = index + 1;
		}
	}

	/// <summary>
	/// Name of a shown difficulty number, as on the difficulty items: below 0 is pro, 0 is
	/// beginner, otherwise the name of the highest threshold reached.
	/// </summary>
	public virtual string GetNameForDiff(int difficulty) {
		if (difficulty < 0) return difficultyProName;
		if (difficulty == 0) return difficultyBeginnerName;
		for (int i = difficultyThresholds.Length - 1; i >= 0; i--)
			if (difficulty >= difficultyThresholds[i]) return difficultyNames[i];
		return string.Empty;
	}

	/// <summary>
	/// Turns the note counts per level into the difficulty lists. Every level that adds notes of its
	/// own (diffArray) becomes a selection; its shown number is the notes playable at that level
	/// (diffNoteCount) per second of play, times 10. Play time runs to the last note less the pauses
	/// that CreateNote adds up, so long rests do not make a chart look easy. A level whose number
	/// would not rise above the one before is left out, so both lists stay ascending.
	/// </summary>
	public virtual void CalculateDifficulty2() {
		diffSelections.Clear();
		diffDisplay.Clear();
		double playSecs = lastNoteSec - totalPauseSecs;
		if (playSecs < 1) playSecs = 1;
		for (int level = 0; level < diffArray.Count; level++) {
			if (diffArray[level] <= 0) continue;
			int display = Mathf.Max(1, Mathf.RoundToInt((float)(diffNoteCount[level] / playSecs * 10)));
			if (diffDisplay.Count > 0 && display <= diffDisplay[diffDisplay.Count - 1]) continue;
			diffSelections.Add(level);
			diffDisplay.Add(display);
		}
	}

	/// <summary>
	/// Lane of a note in triple mode, which plays only lanes 0, 2 and 4. Those keep their lane.
	/// A tap in lane 1 or 3 takes its lower neighbour on even whole beats and its upper one on odd
	/// beats, so a run of them is spread over two lanes (Note.SetTripleLanes tries the next beat
	/// and the mirrored lane to break up drills). A hold head takes the outer neighbour, leaving
	/// the centre lane to the taps. Outside triple mode the lane is kept.
	/// </summary>
	public static int ToTripleType(int noteType, float existOnBeat, bool tripleMode, bool holdNote) {
		if (!tripleMode || noteType == 0 || noteType == 2 || noteType == 4)
			return noteType;
		if (holdNote)
			return noteType == 1 ? 0 : 4;
		return Mathf.FloorToInt(existOnBeat) % 2 == 0 ? noteType - 1 : noteType + 1;
	}
}

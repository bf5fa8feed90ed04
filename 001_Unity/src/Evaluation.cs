/*
 * Tracks scoring and timing accuracy for a play session, mostly in static fields that other
 * scripts reach through the static instance set in Awake. Score adds points for each hit note or
 * hold. CalculateBestScore totals the points possible for notes counted in the current difficulty
 * to get scorePercent, and CalculateTickets turns that into roulette spins or a prize amount.
 * Samples passed to AddAccuracy feed CalculateAccuracyDuringGame, which builds up an auto offset
 * while playing, and CalculateAccuracy, which reports the median and spread. ClearScores and
 * ClearScoresPost reset two separate groups of this state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Evaluation : MonoBehaviour
{
	[System.NonSerialized]
	public static Evaluation instance;
	[System.NonSerialized]
	public static int notesHit;
	[System.NonSerialized]
	public static int nonholdsHit;
	[System.NonSerialized]
	public static int nonholdsTotal;
	[System.NonSerialized]
	public static int notesGood;
	[System.NonSerialized]
	public static int notesEarlyLate;
	[System.NonSerialized]
	public static int notesMissed;
	[System.NonSerialized]
	public static int notesPerfect;
	[System.NonSerialized]
	public static int notesTruePerfect;
	[System.NonSerialized]
	public static int holdsHit;
	[System.NonSerialized]
	public static int holdsTotal;
	[System.NonSerialized]
	public static int combo;
	[System.NonSerialized]
	public static int maxCombo;
	[System.NonSerialized]
	public static float accuracy;
	[System.NonSerialized]
	public static float score;
	[System.NonSerialized]
	public static float scorePercent;
	[System.NonSerialized]
	public static bool fail;
	[System.NonSerialized]
	public static bool proFail;
	[System.NonSerialized]
	public static float proFailTime;
	public float newHighScore = 0f;
	public float bestScore = 0f;

	public float firstDifficulty;
	public float lastDifficulty;
	[System.NonSerialized]
	public static float lastGameScore;
	[System.NonSerialized]
	public static float lastBestScore;
	[System.NonSerialized]
	public static float lastBestPercent;

	public float[] lifeGraph;

	/// <summary>
	/// Raw accuracy samples from AddAccuracy; CalculateAccuracy sorts them in place, so arrival
	/// order is lost after that call.
	/// </summary>
	private List<float> accuracies = new List<float>(1200);
	public int fails = 0;
	public bool abandoned = false;
	public bool quit = false;

	public float debugScoreHold = 0f;
	public float debugScoreMaxHold = 0f;
	public float debugScoreNote = 0f;
	public float debugScoreMaxNote = 0f;

	TranslateSM translate;
	public SongInfo song;

	/// <summary>
	/// translate keeps its previous value when no object named Gameplay Settings exists.
	/// </summary>
	void LoadScripts()
	{
		GameObject g = GameObject.Find("Gameplay Settings");
		if ( g != null )
		{
			translate = (TranslateSM)g.GetComponent(typeof(TranslateSM));
		}
	}

	public void AddAccuracy(float newAccuracy)
	{
		accuracies.Add(newAccuracy);
	}

	/// <summary>
	/// Runs before any Start, so other scripts can use the shared instance from their own Start.
	/// </summary>
	void Awake()
	{
		instance = this;
	}

	// Use this for initialization
	void Start ()
	{
		LoadScripts();
	}

	void OnDestroy()
	{
		// Clears the shared reference only if it still points here, so destroying an older copy
		// leaves a newer one registered.
		if ( instance == this )
			instance = null;
	}
	
	public void DebugLogScore()
	{
		Debug.Log("Notes (" + nonholdsHit + "/" + nonholdsTotal + ") | Holds (" + holdsHit + "/" + holdsTotal + ") | Score (" + score + "/" + bestScore + ") (" + (scorePercent * 100).ToString("F2") + "%)");
	}

	public void CalculateBestScore()
	{
		int previousDiff = Notefield.instance.diffSelections[RenderOptions.instance.firstDifficultyIndex];
		int nonholds;
		int holds;
		nonholds = 0;
		holds = 0;
		// Counts only notes in the current difficulty that are neither disabled nor duplicates;
		// holds are filtered the same way below.
		for ( int i = 0; i < Notefield.noteInfo.Count; i++ )
		{
			if ( !Notefield.noteInfo[i].com.notInDifficulty && !Notefield.noteInfo[i].com.disabled && !Notefield.noteInfo[i].com.duplicateNote )
			{
				nonholds++;
			}
		}
		for ( int i = 0; i < Notefield.holdInfo.Count; i++ )
		{
			if ( !Notefield.holdInfo[i].com.notInDifficulty && !Notefield.holdInfo[i].com.disabled && !Notefield.holdInfo[i].com.duplicateNote )
			{
				holds++;
			}
		}

		// Example: 10 holds at holdScore 50 plus 100 notes at maxScore 1000 give 100500. With
		// nothing countable bestScore is 0 and the float division gives infinity or NaN.
		bestScore = holds * GlobalVars.instance.holdScore;
		bestScore += nonholds * GlobalVars.instance.maxScore;
		scorePercent = score / bestScore;
	}
	
	public void CalculateTickets()
	{
		// No reward during autoplay or with redemption off; hard difficulties also earn nothing
		// unless hard-mode redemption or beginner mode is on.
		if ( !GlobalVars.instance.redemptionEnabled || GlobalVars.autoplay )
		{
			return;
		}
		if ( !GlobalVars.instance.redemptionInHardMode && Notefield.currentDifficultyDisplayed >= Notefield.instance.difficultyThresholds[2] && !Notefield.beginnerMode )
		{
			return;
		}

		int spinsEarnedMultiplier = 1;
		
		//tickets
		if ( GlobalVars.instance.redemptionRoulette )
		{
			// Each extra spin needs a higher spin limit and a lower score bar; e.g.
			// redemptionSpins 3 with scorePercent 0.85 passes only the 0.8 check, giving 2 spins.
			if ( GlobalVars.instance.redemptionSpins >= 2 && scorePercent >= 0.9f ) { spinsEarnedMultiplier += 1; }
			if ( GlobalVars.instance.redemptionSpins >= 3 && scorePercent >= 0.8f ) { spinsEarnedMultiplier += 1; }
			if ( GlobalVars.instance.redemptionSpins >= 4 && scorePercent >= 0.7f ) { spinsEarnedMultiplier += 1; }
			if ( GlobalVars.instance.redemptionSpins >= 5 && scorePercent >= 0.6f ) { spinsEarnedMultiplier += 1; }
			//give out spins on results screen
			GlobalVars.redemptionSpinsDue += spinsEarnedMultiplier;
		}
		else
		{
			// Clamps to 0.5–0.95 and maps linearly onto the skill prize range; e.g. low 10, high
			// 100 and 0.725 give 55 before flooring.
			float lo = .5f;
			float hi = .95f;
			float target = scorePercent;
			if ( target < lo ) target = lo;
			if ( target > hi ) target = hi;
			float remapScore = Remap(target, lo, hi, GlobalVars.instance.redemptionSkillLow, GlobalVars.instance.redemptionSkillHigh);
			
			GlobalVars.instance.redemptionPrizeDue = GlobalVars.instance.redemptionPrizeDue + Mathf.FloorToInt(remapScore); //save to settings file
			Redemption.ue_Tickets(Mathf.FloorToInt(remapScore));
		}
	}
	
	/// <summary>
	/// Linear map of val from range1x..range1y onto range2x..range2y, without clamping; equal
	/// range1 ends divide by zero.
	/// </summary>
	public float Remap(float val, float range1x, float range1y, float range2x, float range2y)
	{
		return (((val - range1x) / (range1y - range1x)) * (range2y - range2x)) + range2x;
	}

	double lastAccuracyTime;
	double timeBetweenAccuracySamples = 0.5f;
	int minimumAccuracySamples = 5;
	/// <summary>
	/// Window tuning for the in-game offset: 25 samples before checking, more than 21 consistent
	/// ones to accept, squared deviation under 0.001 counts as consistent, and irFactor scales each
	/// adjustment.
	/// </summary>
	int numAccuraciesMin = 25;
	int numAccuraciesPass = 21;
	float diffThreshold = 0.001f;
	float irFactor = 0.4f;
	public float accuracyMean;
	public float accuracyVar;
	public float accuracyStdDev;
	public void CalculateAccuracy()
	{
		if ( accuracies.Count < 1 )
		{
			accuracy = 0;
			return;
		}
		// After sorting, the middle index is the median; an even count takes the upper middle,
		// e.g. index 2 of 4.
		accuracies.Sort();
		int middleElement = Mathf.RoundToInt(accuracies.Count / 2);
		accuracy = accuracies[middleElement];


		//find accuracy mean
		float sum = 0;
		int i = 0;
		for ( i = 0; i < accuracies.Count; i++ )
		{
			sum += accuracies[i];
		}
		accuracyMean = sum / accuracies.Count;

		//variance
		float varsum = 0;
		for ( int j = 0; j < accuracies.Count; j++ )
		{
			varsum += Mathf.Pow(accuracies[j] - accuracyMean, 2);
		}
		// Population variance, divided by the count rather than count minus one.
		accuracyVar = (varsum / accuracies.Count);
		accuracyStdDev = Mathf.Sqrt(accuracyVar);
		
		//offset calculation
		if ( GlobalVars.instance.autoOffset && !quit )
		{
			// Applies the amount built up during play to the saved input offset, unless the player
			// quit.
			GlobalVars.instance.inputOffset = (float)(GlobalVars.instance.inputOffset - GlobalVars.instance.autoOffsetAmount);
			GlobalVars.instance.SaveSettings();
		}
	}


	float tempAccMean = 0;
	float tempSumAcc = 0;
	float tempSumAccv = 0;
	List<float> considerationAccuracies = new List<float>(0);
	public void CalculateAccuracyDuringGame(double activatedAt)
	{
		if (accuracies.Count < 1)
		{
			accuracy = 0;
			return;
		}
		// Reads only the newest sample, so each call after AddAccuracy adds one entry to the
		// sliding window.
		float acc = accuracies[accuracies.Count - 1];
		lastAccuracyTime = activatedAt;
		considerationAccuracies.Add(acc);

		// Below 25 samples nothing is checked; above that, a failed check drops the oldest sample
		// so the window slides by one.
		if ( considerationAccuracies.Count >= numAccuraciesMin )
		{
			//find mean
			int i;
			float sum = 0;
			for ( i = 0; i < considerationAccuracies.Count; i++ )
			{
				sum += considerationAccuracies[i];
			}
			tempAccMean = sum / considerationAccuracies.Count;

			int numAccuracies = 0;
			float processedAccuracies = 0;
			float variance = 0;
			for ( i = 0; i < considerationAccuracies.Count; i++ )
			{
				float thisAcc = considerationAccuracies[i];
				float temp = thisAcc - tempAccMean;
				float vari = temp * temp;
				variance += vari;
				// Squared distance under 0.001 means within about 0.0316 of the mean; only those
				// samples are averaged as the offset estimate.
				if ( vari < diffThreshold )
				{
					numAccuracies++;
					processedAccuracies += thisAcc;
				}
			}
			// Zero qualifying samples give NaN here, but the value is used only when more than 21
			// qualified.
			processedAccuracies /= numAccuracies;
			variance /= considerationAccuracies.Count;
			
			// Example: a consistent mean of 0.02 adds 0.008 to autoOffsetAmount, then the window
			// restarts empty.
			if ( variance < diffThreshold && numAccuracies > numAccuraciesPass )
			{
				GlobalVars.instance.autoOffsetAmount += processedAccuracies * irFactor;
				InputOptions.instance.SetMaxMiss();
				considerationAccuracies.Clear();
			}
			else
			{
				considerationAccuracies.RemoveAt(0);
			}
		}
	}

	/// <summary>
	/// Resets per-attempt score, combo and accuracy windows; hit counters and autoOffsetAmount are
	/// left for ClearScoresPost.
	/// </summary>
	public void ClearScores()
	{
		LoadScripts();

		score = 0;
		scorePercent = 0;
		combo = 0;
		maxCombo = 0;
		newHighScore = 0;
		bestScore = 0;
		accuracy = 0;
		InputOptions.instance.buttonTimeSinceLast = 0;
		RenderOptions.instance.missConsecutive = 0;
		accuracies.Clear();
		considerationAccuracies.Clear();
		fails = 0;
		lastAccuracyTime = 0;
		abandoned = false;
		quit = false;
		fail = false;
	}

	/// <summary>
	/// Expects song and Notefield.instance to be set, since both are written below.
	/// </summary>
	public void ClearScoresPost()
	{
		notesHit = 0;
		notesGood = 0;
		notesEarlyLate = 0;
		notesMissed = 0;
		notesPerfect = 0;
		notesTruePerfect = 0;
		bestScore = 0;
		firstDifficulty = 0;
		nonholdsHit = 0;
		nonholdsTotal = 0;
		holdsHit = 0;
		holdsTotal = 0;
		accuracies.Clear();
		accuracyMean = 0;
		accuracyVar = 0;
		accuracyStdDev = 0;
		tempSumAcc = 0;
		tempSumAccv = 0;
		tempAccMean = 0;
		GlobalVars.instance.autoOffsetAmount = 0;
		fail = false;
		proFail = false;
		proFailTime = 0;

		debugScoreMaxHold = 0f;
		debugScoreMaxNote = 0f;
		debugScoreHold = 0f;
		debugScoreNote = 0f;
		
		Notefield.instance.firstNote = 0;
		Notefield.instance.firstNoteSec = 0;
		song.selected = false;
		
		song.shortTitle.Length = 0;
		song.Reset();
	}

	public void WriteLog()
	{
		LoadScripts();
	}

	//notes/holds hit, calculate points and keep track of combo
	int maxHolds;
	float percentInaccuracy;
	float noteScorePercent;
	float scoreRange;
	float thisScore;
	/// <summary>
	/// Fake hits still score and count toward totals but raise neither combo nor notesHit.
	/// </summary>
	public void Score(float percentInaccuracy, float percentScore, bool hold, bool fake)
	{
		scoreRange = GlobalVars.instance.maxScore - GlobalVars.instance.minScore;

		if ( !fake )
		{
			combo++;
			notesHit++;
		}

		if ( !hold )
		{
			// Interpolates from maxScore at 0 to minScore at 1 using the absolute percentScore;
			// e.g. 1000, 500 and -0.2 give 900.
			thisScore = Mathf.Lerp(GlobalVars.instance.maxScore, GlobalVars.instance.minScore, Mathf.Abs(percentScore));
			nonholdsHit++;
			nonholdsTotal++;
		}
		else
		{
			thisScore = GlobalVars.instance.holdScore;
			holdsHit++;
			holdsTotal++;
		}

		score += thisScore;
		if ( !hold && !fake ) GameplayGUI.instance.lastScore = thisScore;
	}
}

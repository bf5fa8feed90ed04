/*
 * Builds and drives the results screen shown after a song. LoadEvaluation fills the single-player
 * panel from the last-run values kept in Communications, Evaluation and GlobalVars.
 * ShowAndCalcXPBonus is a coroutine that computes experience for the run, animates the counters
 * and sliders, saves the new total and level, and shows unlock and level-up windows. In network
 * games, LoadNetstats is invoked once per second to rebuild a ranked scoreboard, and button taps
 * slide the view between the score panel and that list. Start must run before these, because it
 * loads the SongInfo that the XP, purchase and song-info paths read.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
    
[System.Serializable]
public class EvaluationGUI : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only when it still points at this component, so a
	/// newer screen's reference is never wiped by an older one being destroyed.
	/// </summary>
	[System.NonSerialized]
	public static EvaluationGUI instance;
	
	public TextMeshProUGUI songTitle;
	public TextMeshProUGUI songArtist;
	
	public TextMeshProUGUI difficulty;
	
	public TextMeshProUGUI endTime;
	
	public TextMeshProUGUI countHit;
	public TextMeshProUGUI countPerfect;
	public TextMeshProUGUI countGood;
	public TextMeshProUGUI countEarlyLate;
	public TextMeshProUGUI countMiss;
	public TextMeshProUGUI countCombo;
	public TextMeshProUGUI countRolls;
	
	public TextMeshProUGUI countScore;
	public TextMeshProUGUI countPercent;
	public TextMeshProUGUI countPercentDecimal;
	public TextMeshProUGUI countPercentSign;
	public TextMeshProUGUI countRank;
	public TextMeshProUGUI countPercentile;
	public TextMeshProUGUI countFails;
	public TextMeshProUGUI countAccuracy;
	
	public TextMeshProUGUI labelHit;
	public TextMeshProUGUI labelPerfect;
	public TextMeshProUGUI labelGood;
	public TextMeshProUGUI labelEarlyLate;
	public TextMeshProUGUI labelMiss;
	public TextMeshProUGUI labelCombo;
	public TextMeshProUGUI labelRolls;
	public TextMeshProUGUI labelAccuracy;
	
	public TextMeshProUGUI labelScore;
	public TextMeshProUGUI labelPercent;
	
	public TextMeshProUGUI[] extraInfo;
	public TextMeshProUGUI socialMediaInfo;
	public TextMeshProUGUI moreInfo;
	
	public TextMeshProUGUI multiSongInfoTitle;
	public TextMeshProUGUI multiSongInfoArtist;
	
	public TextMeshProUGUI multiListLabels;
	public TextMeshProUGUI multiListScores;
	
	public RectTransform playerResults;
	public CanvasScaler playerResultsScaler;
	public RectTransform multiResults;
	public CanvasScaler multiResultsScaler;
	
	public Transform adButtonsPanel;
	public Transform adButtonsInput;
	public TextMeshProUGUI socialMediaText;
	public TextMeshProUGUI monetizationText;
	public GameObject socialMediaIcons;
	public GameObject buyTrackButton;
	
	public TextMeshProUGUI debugFPS;
	/// <summary>
	/// Number of rows the multiplayer list shows; Start writes this many rows, and
	/// SetMultiplayerResults drops ranked entries past this count.
	/// </summary>
	public int multiEntries;
	public Vector2 screensPositionX;
	public int cameraMovementDirection;
	public bool onListScreen;
	public float cameraMovementAmount;
	public float cameraMovementDuration = 1;
	public TextMeshProUGUI qrText;
	public GameObject qrBubble;
	public TextMeshProUGUI bonusText;
	public TextMeshProUGUI buttonText;
	public TextMeshProUGUI mobileButtonText;
	public TextMeshProUGUI multiResultsScoresText;
	public TextMeshProUGUI multiResultsContinueText;
	public TextMeshProUGUI mobileMultiResultsContinueText;
	public Transform xpTrans;
	public TextMeshProUGUI xpwinTitle;
	public TextMeshProUGUI[] xpwinText;
	public Image[] xpwinBadge;
	public Slider[] xpwinSlider;
	public Transform xplevelTrans;
	public TextMeshProUGUI[] xplevelText;
	public Image[] xplevelBadge;
	public TextMeshProUGUI xplevelTitle;
	public TextMeshProUGUI xplevelNewRank;
	public TextMeshProUGUI xplevelCoinBonus;
	public Image unlockWindow;
	public TextMeshProUGUI unlockNext;
	public TextMeshProUGUI unlockNow;
	public RawImage unlockBanner;
	public Image unlockBadge;
	public TextMeshProUGUI unlockLevel;
	/// <summary>
	/// Makes ShowAndCalcXPBonus a one-shot per component: once set, later calls return without
	/// awarding XP again.
	/// </summary>
	private bool xpwindowShown;
	/// <summary>
	/// True while the XP windows are on screen; GetEvaluationInputs then routes the two buttons to
	/// speedUpTap instead of leaving the screen.
	/// </summary>
	public bool xpResultsShowing;
	/// <summary>
	/// Once set, every running count-up, slider tween and timed wait in the XP sequence finishes at
	/// once. It stays set until ShowAndCalcXPBonus clears it after saving XP, so one tap
	/// fast-forwards all remaining steps.
	/// </summary>
	public bool speedUpTap;
	
	public RectTransform evaluationUI;
	private SongInfo song;
	
	public RectTransform nonProCounts;
	public TextMeshProUGUI countTruePerfect;
	public TextMeshProUGUI sidebarCombo;
	private float screenWidth;
	private float aspectDifference;
	
	public Transform countNumbers;
	public Transform finalCountNumber;
	private Coroutine moveCoroutine;
	/// <summary>
	/// Position of the slide between the score panel (0) and the multiplayer list (1); the move
	/// coroutines read it so a reversed slide takes only the matching share of
	/// cameraMovementDuration.
	/// </summary>
	private float currentProgress;
	
	[System.NonSerialized]
	public static float audioTime;
	[System.NonSerialized]
	public static float audioFullTime;
	[System.NonSerialized]
	public static string audioTimeText;
	public float adButtonActivationDelay = 15;
	/// <summary>
	/// Reference time for the ad and purchase buttons; while it holds -1 their handlers do nothing.
	/// </summary>
	public double screenActiveTime = -1;
	
	/// <summary>
	/// Runs the whole XP sequence as one coroutine, so the caller must start it with
	/// StartCoroutine. It reads the old total, level and thresholds before any change, and writes
	/// the new ones back only after all counters have animated.
	/// </summary>
	public virtual IEnumerator ShowAndCalcXPBonus()
	{
		if (!this.xpwindowShown)
		{
			float xpGained;
			xpGained = 0;
			
			float oldScore;
			oldScore = GlobalVars.playerNoteScore;
			
			float newScore;
			newScore = 0;
			
			int oldLevel;
			oldLevel = GlobalVars.playerLevel;
			
			float xpLastLevel;
			xpLastLevel = GlobalVars.playerXPLastLevel;
				
			float xpNextLevel;
			xpNextLevel = GlobalVars.playerXPNextLevel;
				
			float xpNextBadge;
			xpNextBadge = GlobalVars.playerXPNextBadge;
			
			float pointsBasePlayed;
			pointsBasePlayed = 1000;
			
			float pointsBaseComplete;
			pointsBaseComplete = 1000;
			
			float pointsDifficulty;
			pointsDifficulty = 0.003f;
			
			float pointsTime;
			pointsTime = 0.25f;
			
			float pointsMods;
			pointsMods = 0.25f;
			
			float pointsNoFail;
			pointsNoFail = 0.003f;
			
			float pointsPackBonus;
			pointsPackBonus = 0.25f;
			
			float pointsFailPenalty;
			pointsFailPenalty = 100;
			
			float[] xpAccrued;
			xpAccrued = new float[10];
			
			bool showUnlockWindow;
			showUnlockWindow = false;
			
			bool songUnlockedAlready;
			songUnlockedAlready = false;
			
			bool levelUnlockedAlready;
			levelUnlockedAlready = false;
			
			bool songUnlockable;
			// Song unlocks are only offered when the player does not already have everything
			// unlocked.
			songUnlockable = !(HelperMethods.Decrypt(GlobalVars.playerUnlockAll));
			
			
			// Checks whether this run meets the song's score-unlock goal. The goal is met only if
			// the run was neither quit nor abandoned, reached the goal's percent, met the
			// difficulty rule, was not already met, and unlocks are possible. On success the
			// unlocked song is saved as the next selection so the song list opens on it.
			if (song.unlockGoals.Count > 0)
			{
				ScoreUnlockCondition currentGoal;
				currentGoal = GlobalVars.instance.GetScoreUnlockConditions(song);
				
				bool quitGracefullyOrPracticed;
				quitGracefullyOrPracticed = (!Evaluation.instance.quit) && (!Evaluation.instance.abandoned);
				
				bool metScoreCondition;
				metScoreCondition = (Evaluation.scorePercent >= currentGoal.percent / 100f);
				
				bool metDifficultyCondition;
				// A goal difficulty of -1 asks for a pro-mode clear with no fail of any kind
				// instead of a minimum displayed difficulty. For example, goal difficulty 30 is
				// met by any run shown at 30 or above, with no pro-mode condition.
				metDifficultyCondition = (
					(currentGoal.difficulty != -1 && Notefield.currentDifficultyDisplayed >= currentGoal.difficulty) ||
					(
						currentGoal.difficulty == -1 && 
						!Evaluation.proFail && 
						!Evaluation.fail && 
						Evaluation.instance.fails <= 0 &&
						GlobalVars.instance.proMode
					)
				);
				
				bool notMet;
				notMet = (!currentGoal.IsMet());
				
				if (quitGracefullyOrPracticed && metScoreCondition && metDifficultyCondition && notMet && songUnlockable)
				{
					songUnlockedAlready = true;
					SongOptions.instance.playSampleOnSceneLoad = true;
					SongOptions.instance.lastSelectedSongName = currentGoal.unlockTitle;
					SaveData.SetString("lastSelectedSongName",SongOptions.instance.lastSelectedSongName);
					SaveData.Save();
					unlockBanner.texture = GlobalVars.instance.GetScoreUnlockBanner();
					unlockNext.gameObject.SetActive(false);
					unlockNow.gameObject.SetActive(true);
					unlockNext.text = HelperMethods.Decrypt(GlobalVars.playerLogin) ? Lang.Str("mob_unlock_next") : Lang.Str("mob_unlock_login");
					// The unlock window is only shown when a banner texture exists for it.
					if (unlockBanner.texture != null)
					{
						showUnlockWindow = true;
					}
				}
			}
			
			// When no song was unlocked, the window previews the next level-based unlock instead.
			// It becomes visible only if a banner exists and that unlock level is still above the
			// player's current level.
			if (GlobalVars.instance.nextUnlock > 0 && !songUnlockedAlready)
			{
				unlockNext.gameObject.SetActive(true);
				unlockNext.text = HelperMethods.Decrypt(GlobalVars.playerLogin) ? Lang.Str("mob_unlock_next") : Lang.Str("mob_unlock_login");
				Assets.instance.GetBadge(unlockBadge, GlobalVars.instance.nextUnlock);
				unlockLevel.text = GlobalVars.instance.nextUnlock.ToString("F0");
				unlockNow.gameObject.SetActive(false);
				unlockWindow.gameObject.SetActive(false);
				unlockBanner.texture = GlobalVars.instance.GetNextUnlockBanner();
				if (unlockBanner.texture != null && GlobalVars.instance.nextUnlock > GlobalVars.playerLevel)
				{
					showUnlockWindow = true;
				}
			}
			
			xplevelTrans.gameObject.SetActive(false);
			xpwindowShown = true;
			xpResultsShowing = true;
			
			int i;
			// Resets the XP text rows before counting. Row i+2 shows xpAccrued[i]: row 7 is the
			// fail deduction, row 9 the running total, and rows 10 and 11 the XP left to the next
			// level and next badge.
			for (i=2; i<xpwinText.Length; i=i+1)
			{
				xpwinText[i].text = "+ 0";
				if (i == 7)
				{
					xpwinText[i].text = "- 0";
				}
				else if (i == 9)
				{
					xpwinText[i].text = oldScore.ToString("N0");
				}
				else if (i == 10)
				{
					xpwinText[i].text = "+ " + (xpNextLevel - oldScore).ToString("N0");
				}
				else if (i == 11)
				{
					xpwinText[i].text = "+ " + (xpNextBadge - oldScore).ToString("N0");
				}
			}
			
			// Slider 0 tracks progress from the last level threshold to the next level, and slider
			// 1 tracks progress from the same start to the next badge. Both begin at the old
			// total.
			Assets.instance.GetBadge(xpwinBadge[0], GlobalVars.playerLevel+1);
			xpwinText[0].text = (GlobalVars.playerLevel+1).ToString("F0");
			xpwinSlider[0].minValue = xpLastLevel;
			xpwinSlider[0].maxValue = xpNextLevel;
			xpwinSlider[0].value = oldScore;
			Assets.instance.GetBadge(xpwinBadge[1], GlobalVars.playerNextBadge);
			xpwinText[1].text = GlobalVars.playerNextBadge.ToString("F0");
			xpwinSlider[1].minValue = xpLastLevel;
			xpwinSlider[1].maxValue = xpNextBadge;
			xpwinSlider[1].value = oldScore;
			
			while (!this.gameObject.activeSelf) // wait for the GameObject to become active before tweening
			{
				yield return null;
			}
			
			// Both panels are pushed 2000 units to the right and then tweened back by -2000, so
			// they slide in to the positions they had before.
			float xposition;
			xposition = xpTrans.localPosition.x + 2000;			
			xpTrans.localPosition = new Vector3(xposition, xpTrans.localPosition.y, xpTrans.localPosition.z);
			
			float positionsong;
			positionsong = unlockWindow.transform.localPosition.x + 2000;
			unlockWindow.transform.localPosition = new Vector3(positionsong, unlockWindow.transform.localPosition.y, unlockWindow.transform.localPosition.z);
				
			xpTrans.gameObject.SetActive(true);
			unlockWindow.gameObject.SetActive(showUnlockWindow);
			
			StartCoroutine(Helpers.FlashText(xpwinTitle, xpwinTitle.color, Color.white));
			yield return StartCoroutine(Helpers.TweenObjectX(xpTrans, -2000, 0.5f, this));
			StartCoroutine(Helpers.TweenObjectX(unlockWindow.transform, -2000, 0.5f, this));
			bool coinBonus;
			coinBonus = false;
			
			// With the first mod active and at least one fail, the run gets a coin bonus. In that
			// case the flat fail penalty is replaced by a percent-based cut further down.
			if (Communications.lastMods[0] && Communications.lastFails > 0) coinBonus = true;
			
			// Worked example with difficulty 50, score 0.9, lastMulti 2, first mod off and no song
			// credits: base 1000, difficulty 50*0.003*0.9*1000 = 135, time 2*1000*0.25 = 500,
			// no-fail 0 and pack 0.
			xpAccrued[0] = pointsBasePlayed;
			xpAccrued[1] = (Communications.lastLastDifficulty * pointsDifficulty) * Communications.lastScorePercentSet * pointsBasePlayed;
			xpAccrued[2] = Communications.lastMulti * pointsBasePlayed * pointsTime;
			if (Communications.lastMods[0]) xpAccrued[3] = (Communications.lastLastDifficulty * pointsNoFail) * Communications.lastScorePercentSet * pointsBasePlayed; else xpAccrued[3] = 0;
			
			float packCreditsValue;
			packCreditsValue = 0;
			
			float calcedSongCredits;
			calcedSongCredits = 0;
			if (GlobalVars.instance.coinsPerCredit > 0)
			{
				calcedSongCredits = GlobalVars.instance.valuePerCoin * GlobalVars.instance.coinsPerCredit * song.GetCreditsRequired();
			}
			else
			{
				calcedSongCredits = GlobalVars.instance.valuePerCoin / GlobalVars.instance.creditsPerCoin * song.GetCreditsRequired();
			}
			
			if (GlobalVars.instance.freePlay) calcedSongCredits = 0;
			if (GlobalVars.instance.extraCredits > 0) calcedSongCredits = 0;
			
			// The credits that decide the pack bonus come from this line: zero for a free song,
			// otherwise the song's decrypted credit count.
			calcedSongCredits = song.IsFree() ? 0 : HelperMethods.Decrypt(song.credits);
			
			packCreditsValue = calcedSongCredits * 1000;
			
			// The pack bonus is a flat 1000*0.25 = 250 whenever the song has any credits, whatever
			// their amount.
			xpAccrued[4] = ((packCreditsValue > 0)? 1.0f : 0.0f) * pointsBasePlayed * pointsPackBonus;
			
			xpAccrued[5] = 0;
			if (Communications.lastFails > 0 && (!coinBonus)) xpAccrued[5] = pointsFailPenalty;
			
			// Sums entries 0 to 4, subtracts the penalty, and then raises the result to at least
			// pointsBaseComplete. In the example above, 1635 with one fail and no coin bonus
			// becomes 1535.
			for (i=0; i<=4; i=i+1)
			{
				float xp;
				xp = xpAccrued[i];
				xpGained += xp;
			}
			xpGained -= xpAccrued[5];
			xpGained = Mathf.Max(pointsBaseComplete, xpGained);
			
			// The coin-bonus cut removes the unscored share of the gain after the 1000 minimum is
			// applied, so the final gain can drop below 1000. Example: 1770 gained at 0.9 loses
			// 177 and keeps 1593.
			if (coinBonus)
			{
				xpAccrued[5] = xpGained - (xpGained * Communications.lastScorePercentSet);
				xpGained -= xpAccrued[5];
			}
			
			newScore = oldScore + xpGained;
			xpAccrued[6] = xpGained;
			xpAccrued[7] = newScore;
			// Remaining XP to the next level and to the next badge is clamped at zero once the new
			// total passes those thresholds.
			xpAccrued[8] = Mathf.Max(0, xpNextLevel - newScore);
			xpAccrued[9] = Mathf.Max(0, xpNextBadge - newScore);
			
			double diffTime;
			diffTime = 0;
			
			// Animates each entry in turn. Entries that already equal their starting value are
			// skipped, which leaves an unused bonus showing "+ 0". Entries 0 to 6 are awaited one
			// after another. The total, the level-remaining value and the badge-remaining value
			// then run together with both sliders, and the sequence waits only on the badge
			// slider.
			for (i=0; i<xpAccrued.Length; i=i+1)
			{
				string sign;
				sign = "+ ";
				
				string format;
				format = "F0";
				
				float oldValue;
				oldValue = 0;
				
				if (i == 5)
				{
					sign = "- ";
				}
				else if (i == 7)
				{
					oldValue = oldScore;
					sign = string.Empty;
					format = "N0";
				}
				else if (i == 8)
				{
					oldValue = xpNextLevel - oldScore;
					format = "N0";
				}
				else if (i == 9)
				{
					oldValue = xpNextBadge - oldScore;
					format = "N0";
				}
				
				if(Mathf.Approximately(oldValue, xpAccrued[i])){continue;}
				
				// A half-second pause before the total starts counting, cut short by a tap.
				if (i == 7)
				{
					diffTime = PreciseTime.time;
					while (!speedUpTap && (PreciseTime.time - diffTime < 0.5f))
					{
						yield return null;
					}
				}
				
				if (i != 7 && i != 8 && i != 9)
				{
					yield return StartCoroutine(CountUpValue(xpwinText[i+2],oldValue,xpAccrued[i],sign,format));
				}
				else
				{
					StartCoroutine(CountUpValue(xpwinText[i+2],oldValue,xpAccrued[i],sign,format));
					if (i == 8)
					StartCoroutine(CountUpSlider(xpwinSlider[0],oldScore,newScore));
					else if (i == 9)
					yield return StartCoroutine(CountUpSlider(xpwinSlider[1],oldScore,newScore));
				}
				
			}
			
			// Stores the new total. The level is raised by exactly one when the total reaches the
			// next-level threshold, and SetXP then persists both values.
			GlobalVars.playerNoteScore = newScore;
			
			if (newScore >= xpNextLevel)
			{
				GlobalVars.playerLevel = oldLevel+1;
				levelUnlockedAlready = true;
			}
			GlobalVars.instance.SetXP();
			speedUpTap = false;

			bool unlockReached;
			// Once the player's level reaches the next unlock level, the window switches from
			// "next" to "now", as it also does when a song was unlocked by score.
			unlockReached = (GlobalVars.playerLevel >= GlobalVars.instance.nextUnlock) && songUnlockable;
			unlockNext.gameObject.SetActive(!unlockReached && !songUnlockedAlready);
			unlockNow.gameObject.SetActive(unlockReached || songUnlockedAlready);
			
			// On level-up, this shows the level window with old and new badges, and marks every
			// fifth level with a new-rank label. It also starts the mobile-login coroutine
			// alongside the bonus-coin display, then slides the window up by 2000 from below.
			if (levelUnlockedAlready)
			{
				if (unlockReached)
				{
					// A level-based unlock reached by this level-up becomes the next song selected
					// and is saved, so the song list opens on it.
					SongOptions.instance.playSampleOnSceneLoad = true;
					SongOptions.instance.lastSelectedSongName = GlobalVars.instance.nextUnlockName;
					SaveData.SetString("lastSelectedSongName",SongOptions.instance.lastSelectedSongName);
					SaveData.Save();
					StartCoroutine(Helpers.FlashImage(unlockWindow, unlockWindow.color, Color.white));
				}
				
				xplevelText[0].text = oldLevel.ToString("F0");
				xplevelText[1].text = (oldLevel+1).ToString("F0");
				Assets.instance.GetBadge(xplevelBadge[0], oldLevel);
				Assets.instance.GetBadge(xplevelBadge[1], oldLevel+1);
				if (GlobalVars.playerLevel%5 == 0)
				{
					xplevelNewRank.gameObject.SetActive(true);
				}
				else
				{
					xplevelNewRank.gameObject.SetActive(false);
				}
				
				float yposition;
				yposition = xplevelTrans.localPosition.y - 2000;
				xplevelTrans.localPosition = new Vector3(xplevelTrans.localPosition.x, yposition, xplevelTrans.localPosition.z);
				StartCoroutine(Helpers.FlashImage(xplevelTrans.GetComponent(typeof(Image)) as Image, (xplevelTrans.GetComponent(typeof(Image)) as Image).color, Color.white));
				StartCoroutine(Helpers.FlashText(xplevelTitle, xplevelTitle.color, Color.white));
				StartCoroutine(Helpers.FlashText(xplevelNewRank, xplevelNewRank.color, Color.white));
				
				xplevelTrans.gameObject.SetActive(true);
				xplevelCoinBonus.gameObject.SetActive(true);
				xplevelCoinBonus.text = GlobalVars.instance.bonusCoins.ToString("F0");
				StartCoroutine(InGameCredits.OnMobileLogin(GlobalVars.instance));
				
				yield return StartCoroutine(Helpers.TweenObjectY(xplevelTrans, 2000, 0.5f, this));
			}
			
			// Keeps the results up for three seconds, or until a tap.
			diffTime = PreciseTime.time;
			while (!speedUpTap && (PreciseTime.time - diffTime < 3.0f))
			{
				yield return null;
			}
			
			// Both panels are snapped to x = 0 and then tweened 2000 to the left, off screen,
			// before being hidden.
			xpTrans.localPosition = new Vector3(0,xpTrans.localPosition.y,xpTrans.localPosition.z);
			unlockWindow.transform.localPosition = new Vector3(0, unlockWindow.transform.localPosition.y, unlockWindow.transform.localPosition.z);
			
			StartCoroutine(Helpers.TweenObjectX(unlockWindow.transform, -2000, 0.5f, this));
			yield return StartCoroutine(Helpers.TweenObjectX(xpTrans, -2000, 0.5f, this));
			
			xpTrans.gameObject.SetActive(false);
			unlockWindow.gameObject.SetActive(false);
			xpResultsShowing = false;
		}
	}
	
	/// <summary>
	/// Moves the shown number linearly from beginVal to endVal over half a second; for example, 0
	/// to 1000 shows 500 at 0.25 s. A set speedUpTap ends the loop, and the exact end value is
	/// always written last.
	/// </summary>
	public virtual IEnumerator CountUpValue(TMPro.TextMeshProUGUI textObj, float beginVal, float endVal, String preText, String numType)
	{
		float duration;
		duration = 0.5f;
		
		double startTime;
		startTime = PreciseTime.time;
		
		double endTime;
		endTime = startTime + duration;
		
		float countVal;
		
		while (PreciseTime.time <= endTime && !speedUpTap)
		{
			double t;
			t = ((PreciseTime.time - startTime) / (endTime - startTime));
			countVal = Mathf.Lerp(beginVal, endVal, (float)t);
			textObj.text = preText + countVal.ToString(String.Empty + numType);
			yield return null;
		}
		textObj.text = preText + endVal.ToString(numType);
	}
	
	/// <summary>
	/// Same timing and early exit as CountUpValue, but drives a slider's value and writes endVal
	/// after the loop.
	/// </summary>
	public virtual IEnumerator CountUpSlider(UnityEngine.UI.Slider sliderObj, float beginVal, float endVal)
	{
		float duration;
		duration = 0.5f;
		
		double startTime;
		startTime = PreciseTime.time;
		
		double endTime;
		endTime = startTime + duration;
		
		float countVal;
		
		while (PreciseTime.time <= endTime && !speedUpTap)
		{
			double t;
			t = ((PreciseTime.time - startTime) / (endTime - startTime));
			countVal = Mathf.Lerp(beginVal, endVal, (float)t);
			sliderObj.value = countVal;
			yield return null;
		}
		sliderObj.value = endVal;
	}
	
	/// <summary>
	/// Loads the SongInfo component from the object named "Game Settings". The XP, purchase and
	/// song-info paths all read song, so this must run first.
	/// </summary>
	public virtual void LoadScripts()
	{
		GameObject gameSettings;
		gameSettings = GameObject.Find("Game Settings");
		song = (SongInfo)gameSettings.GetComponent(typeof(SongInfo));
	}
	
	public virtual void Awake()
	{
		instance = this;
	}
	
	/// <summary>
	/// Hides the XP, level and result panels and disables the multiplayer canvas. It then parks the
	/// multiplayer list one screen width to the right, where MoveToListScreen starts from.
	/// </summary>
	public virtual void Start()
	{
		LoadScripts();
		xpTrans.gameObject.SetActive(false);
		xplevelTrans.gameObject.SetActive(false);
		playerResults.gameObject.SetActive(false);
		multiResultsScaler.gameObject.SetActive(false);((Canvas)multiResultsScaler.GetComponent(typeof(Canvas))).enabled = false;
		float aspectRatio;
		aspectRatio = ((float)Screen.width)/((float)Screen.height);
		
		float iPhone5Resolution;
		iPhone5Resolution = 0.5625f;
		
		// Reference width at 1080 units of height for the current aspect ratio. A 9:16 screen
		// (0.5625) gives 1080, and a wider 0.6 screen gives 1152.
		screenWidth = 1080 / iPhone5Resolution * aspectRatio;
		
		aspectDifference = 1 / iPhone5Resolution * aspectRatio;
		
		SetOffsetMinX(multiResults, screenWidth);
		SetOffsetMaxX(multiResults, screenWidth);
		
		
		if (GlobalVars.debugRecordGameFPS)
			debugFPS.gameObject.SetActive(true);
		else
			debugFPS.gameObject.SetActive(false);
		
		multiListLabels.text = string.Empty;
		multiListScores.text = string.Empty;
		
		int i;
		// Writes multiEntries rows of fixed text into both columns; SetMultiplayerResults replaces
		// them with real rows.
		for (i=0; i<multiEntries; i=i+1)
		{
			multiListLabels.text += "#" + (i+1) + ". FIFTEENLETTERS!";
			multiListLabels.text += "\n";
			multiListScores.text += "100" + i + "  99.99%";
			multiListScores.text += "\n";
		}
	}
	
	/// <summary>
	/// Changes only the x of offsetMin, keeping y. The RectTransform is updated only when the
	/// edited copy is assigned back.
	/// </summary>
	private static void SetOffsetMinX(RectTransform rect, float x)
	{
		Vector2 offset = rect.offsetMin;
		offset.x = x;
		rect.offsetMin = offset;
	}
	
	private static void SetOffsetMaxX(RectTransform rect, float x)
	{
		Vector2 offset = rect.offsetMax;
		offset.x = x;
		rect.offsetMax = offset;
	}
	
	/// <summary>
	/// Input is polled here only while GlobalVars.replay is set.
	/// </summary>
	public virtual void Update()
	{
		if(GlobalVars.replay){
			GetEvaluationInputs();
		}
	}
	
	/// <summary>
	/// Adds a personal-best line to bonusText, but only for logged-in players. Differences are
	/// scaled by 10 to match the displayed score. Example: 95.5 against a best of 90.0 gives +55.
	/// An equal score adds nothing.
	/// </summary>
	public virtual void CheckImprovedScore()
	{
		if (!HelperMethods.Decrypt(GlobalVars.playerLogin)) return;
		
		float diffScore;
		diffScore = (Communications.lastScoreSet - Evaluation.lastBestScore) * 10;
		
		float diffPercent;
		diffPercent = (Communications.lastScorePercentSet - Evaluation.lastBestPercent) * 100;
		if (diffPercent < 0) diffPercent = 0;
		
		// if new best score
		if (diffScore > 0)
		{
			if (!string.IsNullOrEmpty(bonusText.text)) bonusText.text += "\n";
			
			// if there was a previous best score
			if (Evaluation.lastBestScore > 0)
			{
				bonusText.text += Lang.Str("eval_personalbest", diffScore.ToString("F0"));
			}
			// first play ever
			else
			{
				bonusText.text += Lang.Str("eval_gamescore", diffScore.ToString("F0"));
			}
		}
		// if lost to personal best
		else if (Communications.lastScoreSet < Evaluation.lastBestScore)
		{
			if (!string.IsNullOrEmpty(bonusText.text)) bonusText.text += "\n";
			bonusText.text += Lang.Str("eval_notpersonalbest", Mathf.Abs(diffScore).ToString("F0"));
		}
	}
	
	/// <summary>
	/// Buttons 8 and 9 are read as taps. During the XP sequence either one only speeds it up. In a
	/// network game, 9 moves forward (score panel to list, then list to game over) and 8 goes back
	/// from the list. Otherwise either button ends the screen. An expired render timer ends the
	/// screen regardless of input.
	/// </summary>
	public virtual void GetEvaluationInputs()
	{
		if (xpResultsShowing)
		{
			if (
			InputOptions.instance.neonButtonsTap[8] != 0 ||
			InputOptions.instance.neonButtonsTap[9] != 0
			)
			{
				speedUpTap = true;
			}
		}
		else if (GlobalVars.playerstate == state.netgame)
		{
			if (InputOptions.instance.neonButtonsTap[9] != 0)
			{
				if (onListScreen)
				{
					StartCoroutine(RenderOptions.instance.GameOver());
				}
				else
				{
					// The running slide is stopped before the opposite one starts, so the two
					// never write offsets in the same frame. currentProgress keeps the point
					// reached.
					if (moveCoroutine != null)
					{
						StopCoroutine(moveCoroutine);
						moveCoroutine = null;
					}
					moveCoroutine = StartCoroutine(MoveToListScreen());
					onListScreen = true;
				}
			}
			else if (InputOptions.instance.neonButtonsTap[8] != 0 && onListScreen)
			{
				if (moveCoroutine != null)
				{
					StopCoroutine(moveCoroutine);
					moveCoroutine = null;
				}
				moveCoroutine = StartCoroutine(MoveToScoreScreen());
				onListScreen = false;
			}
		}
		else
		{
			if (
			InputOptions.instance.neonButtonsTap[8] != 0 ||
			InputOptions.instance.neonButtonsTap[9] != 0
			)
			{
				StartCoroutine(RenderOptions.instance.GameOver());
			}
		}
		
		if (RenderOptions.instance.timerExpired)
		{
			StartCoroutine(RenderOptions.instance.GameOver());
		}
	}
	
	/// <summary>
	/// Slides the player panel left by movementAmount while the list moves from screenWidth to 0.
	/// The remaining duration is cameraMovementDuration times (1 - currentProgress). The final
	/// offsets are always applied at progress 1.
	/// </summary>
	public virtual IEnumerator MoveToListScreen()
	{
		double moveStartTime;
		moveStartTime = PreciseTime.time;
		
		float movementAmount;
		// Blends the two CanvasScaler match modes. At 0 (match width) the panel moves 1080 units,
		// and at 1 (match height) it moves screenWidth.
		movementAmount = ((1f - playerResultsScaler.matchWidthOrHeight) * 1080) + (playerResultsScaler.matchWidthOrHeight * screenWidth);
		
		float tweenDuration;
		tweenDuration = cameraMovementDuration * (1f - currentProgress);
		
		while (PreciseTime.time - moveStartTime < tweenDuration)
		{
			currentProgress = (float)((PreciseTime.time - moveStartTime) / tweenDuration);
			
			SetOffsetMinX(playerResults, Mathf.Lerp(0, -movementAmount, currentProgress));
			SetOffsetMaxX(playerResults, Mathf.Lerp(0, -movementAmount, currentProgress));
			SetOffsetMinX(multiResults, Mathf.Lerp(screenWidth, 0, currentProgress));
			SetOffsetMaxX(multiResults, Mathf.Lerp(screenWidth, 0, currentProgress));
			
			yield return null;
		}
		currentProgress = 1f;
		SetOffsetMinX(playerResults, Mathf.Lerp(0, -movementAmount, 1f));
		SetOffsetMaxX(playerResults, Mathf.Lerp(0, -movementAmount, 1f));
		SetOffsetMinX(multiResults, Mathf.Lerp(screenWidth, 0, 1f));
		SetOffsetMaxX(multiResults, Mathf.Lerp(screenWidth, 0, 1f));
	}
	
	/// <summary>
	/// Reverse of MoveToListScreen. Its duration is cameraMovementDuration times currentProgress;
	/// for example, a 1 s slide reversed at 0.4 takes 0.4 s. The final offsets are always applied
	/// at progress 0.
	/// </summary>
	public virtual IEnumerator MoveToScoreScreen()
	{
		double moveStartTime;
		moveStartTime = PreciseTime.time;
		
		float movementAmount;
		movementAmount = ((1f - playerResultsScaler.matchWidthOrHeight) * 1080) + (playerResultsScaler.matchWidthOrHeight * screenWidth);
		
		float tweenDuration;
		tweenDuration = cameraMovementDuration * currentProgress;
		
		while (PreciseTime.time - moveStartTime < tweenDuration)
		{
			currentProgress = (float)(1f - ((PreciseTime.time - moveStartTime) / tweenDuration));
			
			SetOffsetMinX(playerResults, Mathf.Lerp(0, -movementAmount, currentProgress));
			SetOffsetMaxX(playerResults, Mathf.Lerp(0, -movementAmount, currentProgress));
			SetOffsetMinX(multiResults, Mathf.Lerp(screenWidth, 0, currentProgress));
			SetOffsetMaxX(multiResults, Mathf.Lerp(screenWidth, 0, currentProgress));
			
			yield return null;
		}
		currentProgress = 0;
		SetOffsetMinX(playerResults, Mathf.Lerp(0, -movementAmount, 0));
		SetOffsetMaxX(playerResults, Mathf.Lerp(0, -movementAmount, 0));
		SetOffsetMinX(multiResults, Mathf.Lerp(screenWidth, 0, 0));
		SetOffsetMaxX(multiResults, Mathf.Lerp(screenWidth, 0, 0));
	}
	
	/// <summary>
	/// Does nothing when either the title or the artist is empty. Only the multiplayer header is
	/// shortened: a title over 34 characters keeps its first 31 plus "...", giving 34. The main
	/// title always shows in full.
	/// </summary>
	public virtual void SetTitleAndArtist()
	{
		if (string.IsNullOrEmpty(RenderOptions.songTitle.ToString()) || string.IsNullOrEmpty(RenderOptions.songArtist.ToString())) return;
		string subString;
		subString = RenderOptions.songTitle.ToString();
		if (subString.Length > 34)
		{
			subString = subString.Substring(0, 31);
			
			subString += "...";
		}
		
		songTitle.text = RenderOptions.songTitle.ToString();
		
		songArtist.text = RenderOptions.songArtist.ToString();
		
		multiSongInfoTitle.text = subString;
		multiSongInfoArtist.text = RenderOptions.songArtist.ToString();
	}
	
	/// <summary>
	/// Cancels any pending repeating call by that name.
	/// </summary>
	public virtual void OnDestroy()
	{
		CancelInvoke("SetTitleAndArtistLoop");
		
		if (instance == this)
		{
			instance = null;
		}
	}
	
	/// <summary>
	/// Fills the single-player result panel from the last run. Score, percent, time and misses are
	/// tinted red after a pro fail and cyan in pro mode. It ends by enabling the multiplayer canvas
	/// and starting the one-second LoadNetstats poll when in a network game.
	/// </summary>
	public virtual void LoadEvaluation()
	{
		GameplayGUI.instance.countPerfectLabel.SetActive(true);
		
		if (GlobalVars.instance.proMode)
		{
			if (!GameplayGUI.instance.countTruePerfectGroup.activeSelf)
			GameplayGUI.instance.countTruePerfectGroup.SetActive(true);
		}
		else
		{
			if (GameplayGUI.instance.countTruePerfectGroup.activeSelf)
			GameplayGUI.instance.countTruePerfectGroup.SetActive(false);
			
			// Without pro mode the true-perfect row is hidden, so the counts block is resized by
			// setting its top offset to 74.
			Vector2 countsOffset = nonProCounts.offsetMax;
			countsOffset.y = 74;
			nonProCounts.offsetMax = countsOffset;
		}
		
		CheckLoginBubble();
		
		GlobalVars.instance.gameplayTitleLabel.gameObject.SetActive(false);
		GlobalVars.instance.gameplayHighScoreLabel.gameObject.SetActive(false);
		GameplayGUI.instance.gameguiSpeed.gameObject.SetActive(false);
		GameplayGUI.instance.gameguiDifficulty.gameObject.SetActive(false);
		GlobalVars.instance.mobilePauseButton.gameObject.SetActive(false);
		
		if (HelperMethods.Decrypt(GlobalVars.playerLogin) || SaveData.HasKey("mobile-login-un"))
		GlobalVars.instance.mobileCoinsButton.gameObject.SetActive(true);
		
		Color textColor;
		textColor = countScore.color;
		
		if (Evaluation.proFail)
		textColor = new Color(1, 0.3f, 0.3f, 1);
		else if (GlobalVars.instance.proMode)
		textColor = new Color(0.5f, 1, 1, 1);
		
		if (GlobalVars.debugRecordGameFPS)
			debugFPS.text = "FPS: " + ShowFPS.instance.avgFPS.ToString("F0") + " MS: " + ShowFPS.instance.avgMS.ToString("F2");
		
		difficulty.text = Lang.Str("eval_finaldifficulty", Communications.lastLastDifficulty, GetDifficultyLabel());
		endTime.text = HelperMethods.TextColor(audioTimeText, textColor);
		
		countTruePerfect.text = Communications.lastNotesTruePerfect.ToString("F0");
		// Outside pro mode, true perfects are added into the perfect count instead of having their
		// own row.
		if (GlobalVars.instance.proMode)
			countPerfect.text = Communications.lastNotesPerfect.ToString("F0");
		else
			countPerfect.text = (Communications.lastNotesTruePerfect + Communications.lastNotesPerfect).ToString("F0");
		countGood.text = Communications.lastNotesGood.ToString("F0");
		countEarlyLate.text = Communications.lastNotesEarlyLate.ToString("F0");
		
		Color missColor;
		missColor = countMiss.color;
		if (Evaluation.proFail)
			missColor = textColor;
		
		countMiss.text =  HelperMethods.TextColor(Communications.lastNotesMissed.ToString("F0"), missColor);
		
		Color comboColor;
		comboColor = new Color(0, 1f, 1f);
		// The max combo is shown in yellow only for a run with no misses.
		if (Communications.lastNotesMissed == 0)
		comboColor = Color.yellow;
		
		sidebarCombo.text = Lang.Str("eval_combo") + " " + HelperMethods.TextColor(Communications.lastMaxCombo.ToString("F0"), comboColor);
		countRolls.text = Communications.lastRolls.ToString("F0");
		
		countRank.text = string.Empty;
		
		// Rank bands start at the listed fractions and are checked from the top down. For example,
		// 0.93 gives AA and 0.59 gives F.
		if (Communications.lastScorePercentSet >= 0.975f)
			countRank.text += "AAAA";
		else if (Communications.lastScorePercentSet >= 0.95f)
			countRank.text += "AAA";
		else if (Communications.lastScorePercentSet >= 0.925f)
			countRank.text += "AA";
		else if (Communications.lastScorePercentSet >= 0.9f)
			countRank.text += "A";
		else if (Communications.lastScorePercentSet >= 0.875f)
			countRank.text += "B+";
		else if (Communications.lastScorePercentSet >= 0.825f)
			countRank.text += "B";
		else if (Communications.lastScorePercentSet >= 0.8f)
			countRank.text += "B-";
		else if (Communications.lastScorePercentSet >= 0.775f)
			countRank.text += "C+";
		else if (Communications.lastScorePercentSet >= 0.725f)
			countRank.text += "C";
		else if (Communications.lastScorePercentSet >= 0.7f)
			countRank.text += "C-";
		else if (Communications.lastScorePercentSet >= 0.675f)
			countRank.text += "D+";
		else if (Communications.lastScorePercentSet >= 0.625f)
			countRank.text += "D";
		else if (Communications.lastScorePercentSet >= 0.6f)
			countRank.text += "D-";
		else
			countRank.text += "F";
			
		countFails.text = Lang.Str("eval_fails", "<color=#00FFFF>" + Communications.lastFails + "</color>");
		
		string accuracyString;
		accuracyString = null;
		
		accuracyString = "<color=#00FFFF>";
		// Accuracy is in seconds and is shown in milliseconds. Only positive values get a "+", and
		// negative values keep their own "-". For example, 0.004 shows "+4.0" and 0.012 shows
		// "+12".
		if (Communications.lastAccuracy > 0) accuracyString += "+";
		
		// If the milliseconds are single digits, show a decimal
		if (Mathf.Abs(Communications.lastAccuracy*1000) < 10) accuracyString += (Communications.lastAccuracy*1000).ToString("F1"); else accuracyString += (Communications.lastAccuracy*1000).ToString("F0");
		accuracyString += "</color>";
		
		accuracyString += " <i><color=#0044BB><size=30%><voffset=0.4em> +/- </voffset></size><size=70%>" + (Evaluation.instance.accuracyStdDev*1000).ToString("F0") +"</size></color></i>";
		
		countAccuracy.text = Lang.Str("eval_offset", accuracyString);
		
		countScore.text = HelperMethods.TextColor((Communications.lastScoreSet * 10).ToString("F0"), textColor);
		// The whole percent is floored, so 98.77% shows 98 here and its hundredths appear in a
		// separate field.
		countPercent.text = HelperMethods.TextColor(Mathf.FloorToInt(Communications.lastScorePercentSet * 100).ToString("F0"), textColor);
		
		int percentInteger;
		// Takes the fractional part of the percent as two digits. For example, 0.98768 gives
		// 98.768, so 0.768 becomes 77. A value of 98.996 would round to 100, so it is clamped to
		// 99 to avoid showing 98.100.
		percentInteger = Mathf.RoundToInt((Communications.lastScorePercentSet * 100 % 1) * 100);
		if (Mathf.Round(percentInteger) >= 100) percentInteger = 99;
		
		countPercentDecimal.text = HelperMethods.TextColor(percentInteger.ToString("00"), textColor);
		
		countPercentSign.text = HelperMethods.TextColor("%",textColor);
		
		qrText.transform.parent.gameObject.SetActive(false);
		
		bonusText.text = string.Empty;
		// With redemption on, the line shows either wheel spins or tickets owed, depending on
		// whether roulette mode is active.
		if (GlobalVars.instance.redemptionEnabled)
			if (GlobalVars.instance.redemptionRoulette)
				bonusText.text += Lang.Str("eval_prizewheel", GlobalVars.redemptionSpinsDue);
			else
				bonusText.text += Lang.Str("eval_ticketreward", GlobalVars.instance.redemptionPrizeDue);
			
		CheckImprovedScore();
		
		multiResultsScoresText.gameObject.SetActive(false);
		multiResultsContinueText.gameObject.SetActive(false);
		mobileMultiResultsContinueText.gameObject.SetActive(true);
		
		buttonText.gameObject.SetActive(false);
		mobileButtonText.gameObject.SetActive(true);
		
		socialMediaText.gameObject.SetActive(false);
		socialMediaIcons.SetActive(false);
		
		monetizationText.gameObject.SetActive(true);
		adButtonsPanel.gameObject.SetActive(HelperMethods.Decrypt(GlobalVars.playerLogin));
		adButtonsInput.gameObject.SetActive(HelperMethods.Decrypt(GlobalVars.playerLogin));
		if (song.OwnedSong())
			buyTrackButton.SetActive(false);
		else
			buyTrackButton.SetActive(HelperMethods.Decrypt(GlobalVars.playerLogin));
		
		playerResults.gameObject.SetActive(true);
		
		if (GlobalVars.playerstate == state.netgame)
		{
			multiResultsScaler.gameObject.SetActive(true);
			((Canvas)multiResultsScaler.GetComponent(typeof(Canvas))).enabled = true;
			InvokeRepeating("LoadNetstats", 0, 1);
		}
		
		// The more-info group is hidden only when neither redemption nor score comparison produced
		// any text.
		if (bonusText.text == string.Empty) moreInfo.transform.parent.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Like the other button handlers below, this ignores taps while the object is inactive, before
	/// screenActiveTime is set, and for the first adButtonActivationDelay seconds after it.
	/// </summary>
	public virtual void OnHitShowOffers()
	{
		if (!this.gameObject.activeSelf) return;
		if (screenActiveTime == -1) return;
		if (PreciseTime.time - screenActiveTime < adButtonActivationDelay) return;
		AdController.ShowOffers();
	}
	
	public virtual void OnHitWatchVideo()
	{
		if (!this.gameObject.activeSelf) return;
		if (screenActiveTime == -1) return;
		if (PreciseTime.time - screenActiveTime < adButtonActivationDelay) return;
		AdController.WatchVideo();
	}
	
	public virtual void OnHitGetCoins()
	{
		if (!this.gameObject.activeSelf) return;
		if (screenActiveTime == -1) return;
		if (PreciseTime.time - screenActiveTime < adButtonActivationDelay) return;
		UIMobilePurchaseWindow.SetWindow(HelperMethods.Decrypt(GlobalVars.playerUnlockAll));
		UISongPackDisplay.Localize(Lang.Str("mob_buytrack_pack_item"), Lang.Str("gen_numoff_num"));
		UIMobilePurchaseWindow.ShowWindow();
	}
	
	public virtual void OnHitShowSongInfo()
	{
		if (!this.gameObject.activeSelf) return;
		if (screenActiveTime == -1) return;
		if (PreciseTime.time - screenActiveTime < adButtonActivationDelay) return;
		// Song info is offered only for songs the player does not own. The song's unique name is
		// stored globally before the screen ends.
		if (song.OwnedSong()) return;
		
		GlobalVars.mobileEvalShowSongInfo = song.GetUniqueName();
		StartCoroutine(RenderOptions.instance.GameOver());
		Debug.Log("OnHitShowSongInfo: " + GlobalVars.mobileEvalShowSongInfo);
	}
	
	public virtual void CheckLoginBubble()
	{
		if (qrBubble == null) return;
		qrBubble.SetActive(false);
	}
	
	/// <summary>
	/// Rebuilds both multiplayer columns from the underscore-separated stat strings. Entries are
	/// sorted by their first field, highest first, with an insertion sort. An entry is inserted
	/// only before a strictly lower score, so ties keep arrival order: 500, 800a, 800b sorts to
	/// 800a, 800b, 500.
	/// </summary>
	public virtual void SetMultiplayerResults()
	{
		if (GameplayGUI.instance.playerNetStats != null)
		{
			System.Text.StringBuilder multiResultsLabel;
			multiResultsLabel = new System.Text.StringBuilder();
			
			System.Text.StringBuilder multiResultsScore;
			multiResultsScore = new System.Text.StringBuilder();
			
			List<string> sortedList;
			sortedList = new List<string>();
			
			int i;
			for (i=0; i<GameplayGUI.instance.playerNetStats.Count; i++)
			sortedList.Add(GameplayGUI.instance.playerNetStats[i]);
			
			List<string> sortedStats;
			sortedStats = new List<string>();
			
			for (i=0; i<sortedList.Count; i++) // Sort by score
			{
				string[] list;
				list = Helpers.SplitString("_", sortedList[i]);
				
				float statScore;
				statScore = 0;
				if (list.Length > 0 && !(float.TryParse(list[0], out statScore))) statScore = 0;
				
				bool insertSucceeded;
				insertSucceeded = false;
				for (var q=0; q<sortedStats.Count; q++)
				{
					// After the first insert the rest of the scan is skipped, so each entry is
					// inserted at most once.
					if (insertSucceeded) continue;
					
					string[] list2;
					list2 = Helpers.SplitString("_", sortedStats[q]);
					
					float targetScore;
					targetScore = 0;
					if (list2.Length > 0 && !(float.TryParse(list2[0], out targetScore))) targetScore = 0;
					
					if (statScore > targetScore)
					{
						sortedStats.Insert(q, sortedList[i]);
						insertSucceeded = true;
					}
				}
				
				if (!insertSucceeded) sortedStats.Add(sortedList[i]);
			}
			
			for (i=0; i<sortedStats.Count; i++)
			{
				if (i >= multiEntries) continue;
				
				string thisStat;
				thisStat = sortedStats[i];
				
				if (string.IsNullOrEmpty(thisStat)) continue;
				
				string[] list3;
				list3 = Helpers.SplitString("_", thisStat); // separate the data by underscore (SCOREVALUE_CURRENTHITS_MAXHITS_PLAYERNAME)
				
				float scoreVal;
				scoreVal = 0;
				if (list3.Length > 0 && !(float.TryParse(list3[0], out scoreVal))) scoreVal = 0;
				
				int currentHits;
				currentHits = 0;
				if (list3.Length > 1 && !(int.TryParse(list3[1], out currentHits))) currentHits = 0;
				
				int maxHits;
				maxHits = 0;
				if (list3.Length > 2 && !(int.TryParse(list3[2], out maxHits))) maxHits = 0;
				
				string name;
				name = string.Empty;
				// A name is read only when there are at least four fields. The local player is
				// matched by name without regard to case.
				if (list3.Length > 3) name = HelperMethods.ParseNetStatName(thisStat, i+1);
				
				bool isLocalPlayer;
				isLocalPlayer = GameplayGUI.instance.localPlayerName.ToLower() == name.ToLower();
				
				int rolls;
				rolls = 0;
				// Rolls are read from the last field, but only when there are more than four
				// fields.
				if (list3.Length > 4 && !(int.TryParse(list3[list3.Length - 1], out rolls))) rolls = 0;
				
				bool isDisconnected;
				isDisconnected = false;
				// A player is shown in red if their connection entry has this exact stat string
				// and they are disconnected or have not finished.
				if (GlobalVars.netGameCom != null)
				{
					if (GlobalVars.netGameCom.connectedPlayers != null)
					{
						int q;
						for (q=0; q<GlobalVars.netGameCom.connectedPlayers.Count; q++)
						if (GlobalVars.netGameCom.connectedPlayers[q].stat == thisStat)
						{
							isDisconnected = (GlobalVars.netGameCom.connectedPlayers[q].disconnected || !(GlobalVars.netGameCom.connectedPlayers[q].finished));
						}
					}
				}
				
				// The local player's row uses their own final score, scaled by 10000 to match the
				// stat-string scale. It is divided back down below, so 95.5 becomes 955000 and
				// then 95.5 again, and is shown as a zero-filled 955.
				if (isLocalPlayer) scoreVal = Communications.lastScoreSet * 10000;
				
				float maxPossible;
				maxPossible = 0;
				// The maximum possible is hits times maxScore, plus hold credit only when
				// realHoldNoteEvery is non-zero. A zero maximum gives 0%, and the local player
				// always uses their own percent.
				if (Notefield.instance.realHoldNoteEvery != 0) maxPossible =
					(currentHits * GlobalVars.instance.maxScore) + ((maxHits/Notefield.instance.realHoldNoteEvery) * GlobalVars.instance.holdScore);
				else maxPossible = (currentHits * GlobalVars.instance.maxScore);
				
				if (isLocalPlayer) multiResultsLabel.Append("<color=yellow>");
				else if (isDisconnected) multiResultsLabel.Append("<color=red>");
				multiResultsLabel.AppendFormat("#{0:D2}. {1}\n",i+1,name);
				if (isLocalPlayer || isDisconnected) multiResultsLabel.Append("</color>");
				
				scoreVal = scoreVal / 10000;
				
				float percent;
				percent = (maxPossible == 0) ? 0 : ((scoreVal / maxPossible) * 100);
				if (isLocalPlayer) percent = Communications.lastScorePercentSet * 100;
				
				// The percent is right-aligned in six characters with two decimals, so 95.5
				// becomes " 95.50".
				multiResultsScore.AppendFormat("{0}  {1}%\n", HelperMethods.FillZeros(5,scoreVal*10),string.Format("{0,6:0.00}", percent));
			}
			
			multiListLabels.text = multiResultsLabel.ToString();
			multiListScores.text = multiResultsScore.ToString();
		}
	}
	
	/// <summary>
	/// Called every second by InvokeRepeating. It sets a waiting message, which
	/// SetMultiplayerResults overwrites whenever stats exist. Polling stops once the stats are
	/// final and more than one player is listed; a first-place rank then records a multiplayer win.
	/// </summary>
	public virtual void LoadNetstats()
	{
		GameplayGUI.instance.UpdateNetstats();
		
		multiListLabels.text = Lang.Str("eval_multiresultswaiting");
		multiListScores.text = "...";
		
		if (!(GameplayGUI.finalizeNetstats && GameplayGUI.instance.playerNetStats.Count > 1))
		{
			SetMultiplayerResults();
		}
		else
		{
			CancelInvoke("LoadNetstats");
			if (GameplayGUI.playerRank == 1)
			Communications.lastMultiWin = 1;
			SetMultiplayerResults();
		}
	}
	
	/// <summary>
	/// Outside beginner mode, this scans thresholds from the last index down and returns the short
	/// name of the first one the difficulty reaches. For example, with thresholds 0, 20, 40 and
	/// difficulty 35 it returns index 1. It returns null when the difficulty is below every
	/// threshold.
	/// </summary>
	public virtual string GetDifficultyLabel()
	{
		string returnString = null;
		
		if (Notefield.beginnerMode)
		returnString = Notefield.instance.difficultyBeginnerName;
		else
		{
			int i = Notefield.instance.difficultyThresholds.Length - 1;
			while (i >= 0)
			{
				if (Communications.lastLastDifficulty >= Notefield.instance.difficultyThresholds[i])
				{
					returnString = Notefield.instance.difficultyNamesShort[i];
					break;
				}
				i = i - 1;
			}
		}
		return returnString;
	}
	
	/// <summary>
	/// Formats the length of the second music player's clip as m:ss after rounding to whole
	/// seconds. For example, 125.4 s becomes 125, which is 2 minutes and 5 seconds, shown as
	/// "2:05".
	/// </summary>
	public virtual string GetAudioTime()
	{
		float numMinutes;
		numMinutes = 0;
		
		float numSeconds;
		numSeconds = 0;
		
		string timeZero;
		timeZero = null;
		
		numSeconds = Mathf.Round(SoundManager.instance.musicPlayer[1].clip.length);
		
		int tempNumMinutes;
		tempNumMinutes = (int)(numSeconds / 60);
		numMinutes = tempNumMinutes;
		numSeconds -= tempNumMinutes*60;
		if (numSeconds < 10)
		timeZero = "0" + numSeconds.ToString("F0");
		else
		timeZero = numSeconds.ToString("F0");
			
		return numMinutes.ToString("F0") + ":" + timeZero;
	}
	
	/// <summary>
	/// The coroutine runs on this component, so Unity stops it if this object is deactivated or
	/// destroyed.
	/// </summary>
	public virtual void CheckWaitingForConfirmation()
	{
		StartCoroutine(GlobalVars.instance.CheckWaitingForConfirmationCoro());
	}
	
	public virtual void Main()
	{
	}
}

/*
 * Runs the end-of-song sequence as a coroutine on a RenderOptions instance, stepping through a
 * small state machine in MoveNext. The first step claims the gameOverRun flag and hides the
 * gameplay title and high-score labels. Outside replays, that step also computes scores, accuracy,
 * tickets and the evaluation's audio time, loads the evaluation screen and starts the score save.
 * Non-aborted runs then yield a wait of waitSecsAfterSong seconds and resume in state 2 to fade
 * and draw the life chart. Replays and aborted runs instead show a loading screen and fade out
 * once, guarded by fadeOut. The paths that reach the end clear gameOverRun and set gameOver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Boo.Lang.Runtime;
using UnityScript.Lang;

public partial class RenderOptions : MonoBehaviour
{
	[Serializable]
	internal sealed class GameOverGenerator : Boo.Lang.GenericGenerator<WaitForSeconds>
	{
		internal RenderOptions self;

		public GameOverGenerator(RenderOptions self_)
		{
			self = self_;
		}

		public override System.Collections.Generic.IEnumerator<WaitForSeconds> GetEnumerator()
		{
			// Each enumeration gets a new enumerator that starts in the default state, so the
			// whole sequence runs again from the top.
			return new GameOverEnumerator(self);
		}

		[Serializable]
		internal sealed class GameOverEnumerator : Boo.Lang.GenericGeneratorEnumerator<WaitForSeconds>, IEnumerator
		{
			internal float loadCount;

			internal RenderOptions self;

			public GameOverEnumerator(RenderOptions self_)
			{
				self = self_;
			}

			public override bool MoveNext()
			{
				// State 1 means finished and state 2 means resuming after the post-song wait. Any
				// other state, including the initial one, runs the first step.
				switch (_state)
				{
				case 1:
					return false;
				case 2:
					Fader.instance.FadeDip(Color.white, 0.5f);
					if (HelperMethods.Decrypt(GlobalVars.playerLogin))
					{
						self.StartCoroutine(EvaluationGUI.instance.ShowAndCalcXPBonus());
					}
					self.DrawLifeChart();
					EvaluationGUI.instance.screenActiveTime = PreciseTime.time;
					break;
				default:
					// Guards against a second run while one is active: the flag is set just below
					// and cleared at the end of this method, so an overlapping call returns false
					// without doing anything.
					if (self.gameOverRun)
					{
						return false;
					}
					self.gameOverRun = true;
					GlobalVars.instance.gameplayTitleLabel.gameObject.SetActive(false);
					GlobalVars.instance.gameplayHighScoreLabel.gameObject.SetActive(false);
					AdController.ToggleTapjoyConnection(true);
					if (!GlobalVars.replay)
					{
						if (GlobalVars.debugRecordGameFPS)
						{
							self.StopRecordGameFPS();
						}
						Evaluation.instance.CalculateBestScore();
						Evaluation.instance.CalculateAccuracy();
						self.ProtectScores();
						if (!self.aborted)
						{
							Evaluation.instance.CalculateTickets();
						}
						if (HelperMethods.Decrypt(GlobalVars.playerLogin))
						{
							Evaluation.lastGameScore = GlobalVars.playerGameScore;
							Evaluation.lastBestScore = GlobalVars.playerBestScore;
							Evaluation.lastBestPercent = GlobalVars.playerBestPercent;
						}
						if (SoundManager.instance.musicPlayer[1].clip != null)
						{
							EvaluationGUI.audioFullTime = SoundManager.instance.musicPlayer[1].clip.length;
						}
						// Audio time comes from proFailTime when the pro fail flag is set or no
						// clip is loaded. Otherwise it is the full clip length, so a 180 s clip
						// gives audioTime 180 and the matching FloatToTime text.
						if (Evaluation.proFail || SoundManager.instance.musicPlayer[1].clip == null)
						{
							EvaluationGUI.audioTime = Evaluation.proFailTime;
							EvaluationGUI.audioTimeText = HelperMethods.FloatToTime(Evaluation.proFailTime);
						}
						else
						{
							EvaluationGUI.audioTime = SoundManager.instance.musicPlayer[1].clip.length;
							EvaluationGUI.audioTimeText = HelperMethods.FloatToTime(SoundManager.instance.musicPlayer[1].clip.length);
						}
						if (!self.aborted)
						{
							EvaluationGUI.instance.LoadEvaluation();
							self.StartCoroutine(self.StartTimer());
						}
						// savedGame limits this to one save per RenderOptions. Aborted runs save
						// regardless of the Decrypt result, and autoplay never saves here.
						if (!self.savedGame && (self.aborted || HelperMethods.Decrypt(GlobalVars.playerLogin)) && !GlobalVars.autoplay)
						{
							Communications.instance.StartSaveScore();
							self.savedGame = true;
						}
						// Only non-aborted runs wait; aborted ones fall through to the
						// loading-screen block below in this same step.
						if (!self.aborted)
						{
							return Yield(2, new WaitForSeconds(GlobalVars.instance.waitSecsAfterSong));
						}
					}
					break;
				}
				// Reached both at the end of the first step and after the wait; fadeOut keeps the
				// loading screen and fade from starting twice.
				if (!self.fadeOut && (GlobalVars.replay || self.aborted))
				{
					loadCount = GlobalVars.instance.loadsSinceStartup;
					// Every third load count picks the ComingSoon screen: a count of 6 gives
					// ComingSoon, while 7 gives the default screen.
					if (loadCount % 3 == 0)
					{
						self.StartCoroutine(GlobalVars.instance.ShowLoadingScreen(LoadScreenType.ComingSoon));
					}
					else
					{
						GlobalVars.instance.ShowLoadingScreen();
					}
					self.fadeOut = true;
					Fader.instance.FadeOut();
					if (GlobalVars.instance.timerEvaluation > 0)
					{
						GlobalVars.instance.StopTimer();
					}
					GlobalVars.instance.mobilePauseButton.gameObject.SetActive(false);
					GlobalVars.instance.mobileCancelButton.gameObject.SetActive(false);
				}
				self.gameOverRun = false;
				self.gameOver = true;
				// Moves to state 1, so any later MoveNext returns false at once.
				YieldDefault(1);
				return false;
			}
		}
	}
}

/*
 * Drives SongSelect's screen transitions as hand-built coroutines: stopping the redemption wheel
 * and paying out, leaving redemption, leaving the net lobby, starting a game, entering and backing
 * out of difficulty select, and loading one song's selection assets. Each generator keeps its
 * constructor arguments and builds a fresh enumerator for each enumeration. The enumerator's
 * MoveNext switches on _state, starting at 0, and Yield records the next state plus the value
 * Unity waits on before calling MoveNext again. State 1 marks completion and falls to the default
 * branch. Several paths hold controlLock, and often transitioningState, during a transition and
 * release them at the end, next to GlobalVars.ChangeState.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using ArabicSupport;
using Boo.Lang;

public partial class SongSelect : UnityEngine.MonoBehaviour
{
	internal sealed partial class StopRedemptionWheelGenerator : GenericGenerator<WaitForSeconds>
	{
		internal sealed partial class StopRedemptionWheelEnumerator : GenericGeneratorEnumerator<WaitForSeconds>, System.Collections.IEnumerator
		{
			/// <summary>
			/// Runs in four phases: stop the automatic ticket cycling, step the selection through
			/// switchCount more tickets with growing pauses, pay out whichever ticket ends up
			/// selected, then either finish at once when spins remain or poll every frame until the
			/// prize is settled.
			/// </summary>
			public override bool MoveNext()
			{
				switch (_state)
				{
				case 0:
					// Stops the repeating SwitchTicket invoke, so from here on the only ticket
					// changes are the timed ones below.
					self.CancelInvoke("SwitchTicket");
					// The wheel steps through about half the tickets before stopping; with 7
					// tickets switchCount is 3, so three switches follow, and with 0 or 1 ticket there are
					// none and it goes straight to the payout wait.
					switchCount = Mathf.FloorToInt(self.tickets.Length / 2);
					switchesDone = 0;
					return NextTicketSwitch();
				case 2:
					// Each resume advances one ticket and counts it; NextTicketSwitch then picks
					// the next delay or moves on to payout.
					self.SwitchTicket();
					switchesDone++;
					return NextTicketSwitch();
				case 3:
					// The payout uses the ticket that is selected after the last switch.
					ticketValue = ((TicketItem)self.selectedTicket.GetComponent(typeof(TicketItem))).ticketValue;
					// The amount is recorded as due before AwardPrize starts, so
					// WaitForPrizeAwarded sees a positive amount until it is settled.
					GlobalVars.instance.redemptionPrizeDue += ticketValue;
					// With fakeTicketProcessing on, the amount is still added as due, but
					// Redemption.ue_Tickets is not called.
					if (!GlobalVars.instance.fakeTicketProcessing)
					{
						Redemption.ue_Tickets(ticketValue);
					}
					self.StartCoroutine_Auto(self.AwardPrize());
					// Category 6 plays jackpotwin; every other category plays prizewin.
					if (((TicketItem)self.selectedTicket.GetComponent(typeof(TicketItem))).ticketCategory == 6)
					{
						SoundManager.instance.PlaySFX(1, sfxclip.jackpotwin, 1, 0.4f);
					}
					else
					{
						SoundManager.instance.PlaySFX(1, sfxclip.prizewin, 1, 0.4f);
					}
					SongSelectGUI.instance.ShowGUI();
					self.redemptionSpinning = false;
					self.redemptionSpun = false;
					// When spins remain, the spin-ready prompt starts and input is unlocked at
					// once, and the coroutine ends without waiting for the prize; otherwise
					// controlLock is left as it is and the coroutine waits.
					if (GlobalVars.redemptionSpinsDue > 0)
					{
						self.StartCoroutine_Auto(SongSelectGUI.instance.SpinReady());
						self.controlLock = false;
						YieldDefault(1);
						return false;
					}
					return WaitForPrizeAwarded();
				case 4:
					return WaitForPrizeAwarded();
				default:
					return false;
				}
			}
			
			/// <summary>
			/// Picks the pause before the next switch, which grows by 0.1 s per switch done: with
			/// switchCount 3 the waits are 0.1, 0.2 and 0.3 s, 0.6 s in all. After the last switch,
			/// a 0.5 s pause leads to state 3, the payout.
			/// </summary>
			private bool NextTicketSwitch()
			{
				if (switchesDone < switchCount)
				{
					return Yield(2, new WaitForSeconds(0.1f + switchesDone * 0.1f));
				}
				return Yield(3, new WaitForSeconds(0.5f));
			}
			
			/// <summary>
			/// Yields null in state 4, so Unity resumes on the next frame, and repeats while
			/// redemptionPrizeDue is above zero; once it is zero or less, the coroutine ends.
			/// </summary>
			private bool WaitForPrizeAwarded()
			{
				if (GlobalVars.instance.redemptionPrizeDue > 0)
				{
					return YieldDefault(4);
				}
				YieldDefault(1);
				return false;
			}
		}
	}
	/// <summary>
	/// Returns from redemption to song select: starts the music, waits 1 s, slides the current song
	/// view out, waits 1 s, swaps the prize box for the normal panels sliding in, then after 0.4 s
	/// shows song info and unlocks input.
	/// </summary>
	[System.Serializable]
	internal sealed class QuitRedemptionGenerator : GenericGenerator<WaitForSeconds>
	{
		internal SongSelect self;
		
		public QuitRedemptionGenerator(SongSelect self_)
		{
			self = self_;
		}
		
		/// <summary>
		/// Returns a new enumerator on every call, so each enumeration starts again at state 0 with
		/// the stored SongSelect.
		/// </summary>
		public override IEnumerator<WaitForSeconds> GetEnumerator()
		{
			return new QuitRedemptionEnumerator(self);
		}
		
		[System.Serializable]
		internal sealed class QuitRedemptionEnumerator : GenericGeneratorEnumerator<WaitForSeconds>, System.Collections.IEnumerator
		{
			/// <summary>
			/// Song view captured in state 2 so its elements can be tweened out.
			/// </summary>
			internal UISongView activeSongView;
			/// <summary>
			/// unlockDisplayY and unlockDisplayPosition hold the raised start point of the unlock
			/// display during state 3.
			/// </summary>
			internal float unlockDisplayY;
			internal Vector3 unlockDisplayPosition;
			internal SongSelect self;
			
			public QuitRedemptionEnumerator(SongSelect self_)
			{
				self = self_;
			}
			
			public override bool MoveNext()
			{
				switch (_state)
				{
				case 0:
					self.StartCoroutine_Auto(SoundManager.instance.PlayMusic(0, 0, true, true, true, false));
					// Cancels a pending AutoPressEnter invoke so it cannot fire during the
					// transition.
					self.CancelInvoke("AutoPressEnter");
					return Yield(2, new WaitForSeconds(1));
				case 2:
					// The 1 s wait can outlast the song select object; a null SongSelect.instance
					// ends the coroutine before any UI is touched.
					if (SongSelect.instance == null)
					{
						return false;
					}
					self.HidePanels(1);
					// Positions are reset to their initial values first, so the 1200-unit tweens
					// start from a known place.
					self.guiOtherInfo.localPosition = self.guiOtherInfoInitialPosition;
					self.guiSongView.localPosition = self.guiSongviewInitialPosition;
					activeSongView = SongSelectGUI.instance.GetActiveSongView();
					activeSongView.ResetPosition();
					self.StartCoroutine_Auto(Helpers.TweenObjectX(activeSongView.uiElements, 1200, 0.4f, self));
					self.StartCoroutine_Auto(Helpers.TweenObjectX(self.guiSongView, 1200, 0.4f, self));
					return Yield(3, new WaitForSeconds(1));
				case 3:
					if (SongSelect.instance == null)
					{
						return false;
					}
					self.guiOtherInfo.gameObject.SetActive(true);
					self.guiSongView.gameObject.SetActive(true);
					self.scoreAndMultiWindow.SetActive(true);
					self.redemptionPrizeBox.gameObject.SetActive(false);
					// The panels are placed 1200 units right of their initial spots and tweened by
					// -1200, so they slide back in and end where they started.
					self.guiOtherInfo.localPosition = self.guiOtherInfoInitialPosition + new Vector3(1200, 0, 0);
					self.guiSongView.localPosition = self.guiSongviewInitialPosition + new Vector3(1200, 0, 0);
					self.StartCoroutine_Auto(Helpers.TweenObjectX(self.guiOtherInfo, -1200, 0.4f, self));
					self.StartCoroutine_Auto(Helpers.TweenObjectX(self.guiSongView, -1200, 0.4f, self));
					SongSelectGUI.instance.unlockDisplayArcade.transform.localPosition = SongSelectGUI.instance.unlockDisplayArcadeAnchor.localPosition;
					unlockDisplayPosition = SongSelectGUI.instance.unlockDisplayArcade.transform.localPosition;
					// The unlock display is snapped to its anchor, lifted 200 and tweened by -200
					// back down: with the anchor at y 40 it starts at 240 and settles at 40.
					// unlockDisplayY keeps the raised y.
					unlockDisplayY = unlockDisplayPosition.y = SongSelectGUI.instance.unlockDisplayArcade.transform.localPosition.y + 200;
					SongSelectGUI.instance.unlockDisplayArcade.transform.localPosition = unlockDisplayPosition;
					self.StartCoroutine_Auto(Helpers.TweenObjectY(SongSelectGUI.instance.unlockDisplayArcade.transform, -200, 0.4f, self));
					// The CD camera likewise starts 50 above its initial position and eases down
					// by 50 over 0.8 s.
					self.cdCamera.position = self.cdCameraInitialPosition + new Vector3(0, 50, 0);
					self.StartCoroutine_Auto(Helpers.TweenObjectY(self.cdCamera, -50, 0.8f, self));
					GlobalVars.ChangeState(state.songselect);
					// Finds the object named Tickets by name and destroys it before the panels
					// return.
					UnityEngine.Object.Destroy(UnityEngine.GameObject.Find("Tickets"));
					self.ShowPanels();
					self.transitioningState = false;
					return Yield(4, new WaitForSeconds(0.4f));
				case 4:
					// Runs after the 0.4 s slide-in. guiSongView is switched off again, and song
					// info is shown for the decrypted selected ID.
					self.guiSongView.gameObject.SetActive(false);
					SongSelectGUI.instance.ShowSongInfo(HelperMethods.Decrypt(self.selectedID));
					SongSelectGUI.instance.redemptionView.SetActive(false);
					self.controlLock = false;
					// CreditEnteredStartTimer is called only when InGameCredits.HasDefaultCredits
					// is true.
					if (InGameCredits.HasDefaultCredits())
					{
						self.CreditEnteredStartTimer();
					}
					YieldDefault(1);
					return false;
				default:
					return false;
				}
			}
		}
	}
	/// <summary>
	/// Runs BackOutOfNetLobby with immediate false; yielding the started Coroutine makes this one
	/// wait until that coroutine finishes, then it ends.
	/// </summary>
	[System.Serializable]
	internal sealed class BackOutOfNetLobbyDefaultGenerator : GenericGenerator<Coroutine>
	{
		internal SongSelect self;
		
		public BackOutOfNetLobbyDefaultGenerator(SongSelect self_)
		{
			self = self_;
		}
		
		public override IEnumerator<Coroutine> GetEnumerator()
		{
			return new BackOutOfNetLobbyDefaultEnumerator(self);
		}
		
		[System.Serializable]
		internal sealed class BackOutOfNetLobbyDefaultEnumerator : GenericGeneratorEnumerator<Coroutine>, System.Collections.IEnumerator
		{
			internal SongSelect self;
			
			public BackOutOfNetLobbyDefaultEnumerator(SongSelect self_)
			{
				self = self_;
			}
			
			public override bool MoveNext()
			{
				switch (_state)
				{
				case 0:
					return Yield(2, self.StartCoroutine_Auto(self.BackOutOfNetLobby(false)));
				case 2:
					YieldDefault(1);
					return false;
				default:
					return false;
				}
			}
		}
	}
	/// <summary>
	/// Leaves the net lobby back to difficulty select, optionally after the waitForSelect delay.
	/// </summary>
	[System.Serializable]
	internal sealed class BackOutOfNetLobbyGenerator : GenericGenerator<YieldInstruction>
	{
		/// <summary>
		/// With isImmediate false, a waitForSelect pause comes between hiding and showing the
		/// panels; with true, ShowDifficultySelect runs in the same MoveNext call.
		/// </summary>
		internal bool isImmediate;
		internal SongSelect self;
		
		public BackOutOfNetLobbyGenerator(bool immediate, SongSelect self_)
		{
			isImmediate = immediate;
			self = self_;
		}
		
		public override IEnumerator<YieldInstruction> GetEnumerator()
		{
			return new BackOutOfNetLobbyEnumerator(isImmediate, self);
		}
		
		[System.Serializable]
		internal sealed class BackOutOfNetLobbyEnumerator : GenericGeneratorEnumerator<YieldInstruction>, System.Collections.IEnumerator
		{
			internal int containerY;
			internal Vector3 containerPosition;
			internal bool isImmediate;
			internal SongSelect self;
			
			public BackOutOfNetLobbyEnumerator(bool immediate, SongSelect self_)
			{
				isImmediate = immediate;
				self = self_;
			}
			
			public override bool MoveNext()
			{
				switch (_state)
				{
				case 0:
					// Backing out is allowed in free play, when timerSelect is zero or less, or
					// while timerRemaining is above zero. A timed session with timerSelect 30 and
					// timerRemaining 0 ends here with no change.
					if (!GlobalVars.instance.freePlay && !(GlobalVars.instance.timerSelect <= 0) && !(GlobalVars.timerRemaining > 0))
					{
						return false;
					}
					// playerDifficultyCategory resets to 0; the input and transition flags stay
					// set until ShowDifficultySelect clears them.
					GlobalVars.playerDifficultyCategory = 0;
					self.controlLock = true;
					self.transitioningState = true;
					// A drag-driven wheel is stopped so it does not keep moving during the
					// transition.
					if (InputDragSongs.usingDrag && InputDragSongs.instance != null)
					{
						InputDragSongs.instance.StopWheel();
					}
					SoundManager.instance.PlaySFX(1, sfxclip.cancelitem, 1.3f, 0.6f);
					self.HidePanels(1);
					if (!isImmediate)
					{
						return Yield(2, SongSelect.waitForSelect);
					}
					return ShowDifficultySelect();
				case 2:
					return ShowDifficultySelect();
				default:
					return false;
				}
			}
			
			/// <summary>
			/// Sets the multiplayer item container's world y to 200, keeping x and z, and switches
			/// the state to difficultyselect. Both flags are released last, so input returns only
			/// after the panels are shown.
			/// </summary>
			private bool ShowDifficultySelect()
			{
				if (self.multiplayerItemContainer != null)
				{
					containerY = 200;
					containerPosition = self.multiplayerItemContainer.transform.position;
					containerPosition.y = containerY;
					self.multiplayerItemContainer.transform.position = containerPosition;
				}
				GlobalVars.ChangeState(state.difficultyselect);
				self.difficultyContainer.SetActive(true);
				self.ShowPanels();
				self.transitioningState = false;
				self.controlLock = false;
				YieldDefault(1);
				return false;
			}
		}
	}
	/// <summary>
	/// Starts play of the selected song: stops the select timer, writes high scores, hides the song
	/// UI, moves the main camera, slides the panels out, zooms to the wheel and fades out.
	/// </summary>
	[System.Serializable]
	internal sealed class StartGameGenerator : GenericGenerator<WaitForSeconds>
	{
		internal SongSelect self;
		
		public StartGameGenerator(SongSelect self_)
		{
			self = self_;
		}
		
		public override IEnumerator<WaitForSeconds> GetEnumerator()
		{
			return new StartGameEnumerator(self);
		}
		
		[System.Serializable]
		internal sealed class StartGameEnumerator : GenericGeneratorEnumerator<WaitForSeconds>, System.Collections.IEnumerator
		{
			internal UISongView activeSongView;
			internal SongSelect self;
			
			public StartGameEnumerator(SongSelect self_)
			{
				self = self_;
			}
			
			public override bool MoveNext()
			{
				switch (_state)
				{
				case 0:
					if (GlobalVars.instance != null)
					{
						// The select timer is stopped only when timerSelect is above zero; a
						// missing GlobalVars is only logged.
						if (!(GlobalVars.instance.timerSelect <= 0))
						{
							GlobalVars.instance.StopTimer();
						}
					}
					else
					{
						UnityEngine.Debug.Log("SongSelect | StartGame() | GlobalVars was NULL.");
					}
					// A null selectedDifficulty quits the application and ends the coroutine with
					// no further steps.
					if (self.selectedDifficulty == null)
					{
						UnityEngine.Debug.Log("SongSelect | StartGame() | Selected difficulty is null! KILL EVERYTHING.");
						UnityEngine.Application.Quit();
						return false;
					}
					// playSong is set and high scores are written before any animation;
					// controlLock is taken here and nothing in this coroutine releases it.
					self.playSong = true;
					self.WriteHighScores();
					self.controlLock = true;
					GlobalVars.instance.mobileCancelButton.gameObject.SetActive(false);
					self.mobileOptionsInputs.gameObject.SetActive(false);
					if (SongSelectGUI.instance != null)
					{
						SongSelectGUI.instance.SetSongViewBioActive(HelperMethods.Decrypt(self.selectedID), false);
					}
					else
					{
						UnityEngine.Debug.Log("SongSelect | StartGame() | SongSelectGUI was NULL.");
					}
					SongSelectGUI.instance.HideSongInfoWindow();
					SongSelectGUI.instance.HideUnlockWindowStart();
					return Yield(2, new WaitForSeconds(0.25f));
				case 2:
					self.MoveMainCamera(1, 0);
					self.MoveMainCamera(-1, 0.2f);
					// When the attract billboard was shown, the panel slide-out is skipped and the
					// zoom starts now. The normal path waits 0.25 + 0.3 + 0.3 s before the zoom;
					// this one waits only 0.25 s.
					if (self.attractBillboardShown)
					{
						return ZoomToWheel();
					}
					return Yield(3, new WaitForSeconds(0.3f));
				case 3:
					// Each UI reference is null-checked and logged rather than dereferenced, so a
					// missing panel only skips its own slide-out.
					if (self.guiOtherInfo != null)
					{
						self.guiOtherInfo.localPosition = self.guiOtherInfoInitialPosition;
					}
					else
					{
						UnityEngine.Debug.Log("SongSelect | StartGame() | guiOtherInfo was NULL.");
					}
					activeSongView = null;
					if (SongSelectGUI.instance != null)
					{
						activeSongView = SongSelectGUI.instance.GetActiveSongView();
					}
					else
					{
						UnityEngine.Debug.Log("SongSelect | StartGame() | SongSelectGUI was NULL.");
					}
					if (self.guiOtherInfo != null)
					{
						self.StartCoroutine_Auto(Helpers.TweenObjectX(self.guiOtherInfo, 1200, 0.35f, self));
					}
					else
					{
						UnityEngine.Debug.Log("SongSelect | StartGame() | guiOtherInfo was NULL.");
					}
					if (activeSongView != null && activeSongView.uiElements != null)
					{
						self.StartCoroutine_Auto(Helpers.TweenObjectX(activeSongView.uiElements, 1200, 0.35f, self));
					}
					else
					{
						UnityEngine.Debug.Log("SongSelect | StartGame() | l_activeSongView or uiElements was NULL.");
					}
					return Yield(4, new WaitForSeconds(0.3f));
				case 4:
					return ZoomToWheel();
				case 5:
					Fader.instance.FadeOut();
					YieldDefault(1);
					return false;
				default:
					return false;
				}
			}
			
			/// <summary>
			/// Resets the CD camera to its initial position and raises it by 50 over 0.6 s while
			/// worldCamera plays camera-zoomtowheel, stopping other clips. After 1 s, state 5 fades
			/// out and ends.
			/// </summary>
			private bool ZoomToWheel()
			{
				self.cdCamera.position = self.cdCameraInitialPosition;
				self.StartCoroutine_Auto(Helpers.TweenObjectY(self.cdCamera, 50, 0.6f, self));
				self.worldCamera.gameObject.GetComponent<Animation>().Play("camera-zoomtowheel", PlayMode.StopAll);
				return Yield(5, new WaitForSeconds(1));
			}
		}
	}
	/// <summary>
	/// Moves from song select into difficulty select for the chosen song, first waiting for the
	/// score unlock banner.
	/// </summary>
	[System.Serializable]
	internal sealed class SelectSongGenerator : GenericGenerator<Coroutine>
	{
		internal SongSelect self;
		
		public SelectSongGenerator(SongSelect self_)
		{
			self = self_;
		}
		
		public override IEnumerator<Coroutine> GetEnumerator()
		{
			return new SelectSongEnumerator(self);
		}
		
		[System.Serializable]
		internal sealed class SelectSongEnumerator : GenericGeneratorEnumerator<Coroutine>, System.Collections.IEnumerator
		{
			internal SongSelect self;
			
			public SelectSongEnumerator(SongSelect self_)
			{
				self = self_;
			}
			
			public override bool MoveNext()
			{
				switch (_state)
				{
				case 0:
					// Copies the selected song's info into self.song, which the later steps read.
					self.selectedSongInfo.CopyInfoTo(self.song);
					// Without GlobalVars, the unlock goals and the banner are skipped and
					// difficulty select is entered in this same call.
					if (GlobalVars.instance != null)
					{
						GlobalVars.instance.PopulateUnlockGoals(self.song);
						return Yield(2, self.StartCoroutine_Auto(GlobalVars.instance.SetScoreUnlockBanner(self.song)));
					}
					return EnterDifficultySelect();
				case 2:
					return EnterDifficultySelect();
				default:
					return false;
				}
			}
			
			private bool EnterDifficultySelect()
			{
				GlobalVars.ChangeState(state.difficultyselect);
				if (self.songsContainer != null)
				{
					self.songsContainer.SetActive(false);
				}
				if (self.difficultyContainer != null)
				{
					self.difficultyContainer.SetActive(true);
				}
				// Loading of song-specific data is started but not awaited; LoadDifficulties runs
				// straight after.
				self.StartCoroutine_Auto(AssetLoader.instance.WaitForSongSpecificDataToLoad(self.song.shortTitle.ToString().ToLower(), GlobalVars.instance.stereoAudio));
				self.LoadDifficulties();
				// If the player lacks the credits for the song, or the song is not selectable at
				// playerLevel, BackOutOfDifficultySelect starts at once, after the state change
				// above.
				if (!InGameCredits.HasEnoughCredits(self.song.GetCreditsRequired(), HelperMethods.Decrypt(self.song.requiresGold), HelperMethods.Decrypt(GlobalVars.playerLogin)) || !self.song.IsSelectable(GlobalVars.playerLevel))
				{
					self.StartCoroutine_Auto(self.BackOutOfDifficultySelect());
				}
				YieldDefault(1);
				return false;
			}
		}
	}
	/// <summary>
	/// Runs BackOutOfDifficultySelect with immediate false and waits for that coroutine to finish
	/// before ending.
	/// </summary>
	[System.Serializable]
	internal sealed class BackOutOfDifficultySelectDefaultGenerator : GenericGenerator<Coroutine>
	{
		internal SongSelect self;
		
		public BackOutOfDifficultySelectDefaultGenerator(SongSelect self_)
		{
			self = self_;
		}
		
		public override IEnumerator<Coroutine> GetEnumerator()
		{
			return new BackOutOfDifficultySelectDefaultEnumerator(self);
		}
		
		[System.Serializable]
		internal sealed class BackOutOfDifficultySelectDefaultEnumerator : GenericGeneratorEnumerator<Coroutine>, System.Collections.IEnumerator
		{
			internal SongSelect self;
			
			public BackOutOfDifficultySelectDefaultEnumerator(SongSelect self_)
			{
				self = self_;
			}
			
			public override bool MoveNext()
			{
				switch (_state)
				{
				case 0:
					return Yield(2, self.StartCoroutine_Auto(self.BackOutOfDifficultySelect(false)));
				case 2:
					YieldDefault(1);
					return false;
				default:
					return false;
				}
			}
		}
	}
	/// <summary>
	/// Leaves difficulty select back to song select, destroying the difficulty and multiplayer
	/// containers and leaving the network room.
	/// </summary>
	[System.Serializable]
	internal sealed class BackOutOfDifficultySelectGenerator : GenericGenerator<YieldInstruction>
	{
		internal bool isImmediate;
		internal SongSelect self;
		
		public BackOutOfDifficultySelectGenerator(bool immediate, SongSelect self_)
		{
			isImmediate = immediate;
			self = self_;
		}
		
		public override IEnumerator<YieldInstruction> GetEnumerator()
		{
			return new BackOutOfDifficultySelectEnumerator(isImmediate, self);
		}
		
		[System.Serializable]
		internal sealed class BackOutOfDifficultySelectEnumerator : GenericGeneratorEnumerator<YieldInstruction>, System.Collections.IEnumerator
		{
			internal bool isImmediate;
			internal SongSelect self;
			
			public BackOutOfDifficultySelectEnumerator(bool immediate, SongSelect self_)
			{
				isImmediate = immediate;
				self = self_;
			}
			
			public override bool MoveNext()
			{
				switch (_state)
				{
				case 0:
					// Allowed in free play, when timerSelect is zero or less, in attract mode, or
					// when timerRemaining is at least timerDifficulty + 1; with timerDifficulty
					// 10, that means 11 or more. Otherwise nothing changes.
					if (!GlobalVars.instance.freePlay && !(GlobalVars.instance.timerSelect <= 0) && !(GlobalVars.timerRemaining >= GlobalVars.timerDifficulty + 1) && !self.inAttractMode)
					{
						return false;
					}
					// Outside free play and attract mode, each back-out calls DecrementTimer.
					if (!GlobalVars.instance.freePlay && !self.inAttractMode)
					{
						GlobalVars.instance.DecrementTimer();
					}
					self.controlLock = true;
					self.transitioningState = true;
					if (InputDragSongs.usingDrag && InputDragSongs.instance != null)
					{
						InputDragSongs.instance.StopWheel();
					}
					// dontStartNetGame stays true through the transition and is cleared in
					// ReturnToSongSelect after LeaveRoom.
					self.dontStartNetGame = true;
					SoundManager.instance.PlaySFX(1, sfxclip.cancelitem, 1.3f, 0.6f);
					self.MultiItemReset();
					// Marks sample playback as off and complete.
					self.playSample = false;
					self.playSampleComplete = true;
					self.HidePanels(-1);
					if (!isImmediate)
					{
						return Yield(2, SongSelect.waitForSelect);
					}
					return ReturnToSongSelect();
				case 2:
					return ReturnToSongSelect();
				default:
					return false;
				}
			}
			
			private bool ReturnToSongSelect()
			{
				if (self.difficultyContainer != null)
				{
					UnityEngine.Object.Destroy(self.difficultyContainer);
				}
				if (self.multiplayerItemContainer != null)
				{
					UnityEngine.Object.Destroy(self.multiplayerItemContainer);
				}
				self.difficulties.Clear();
				GlobalVars.ChangeState(state.songselect);
				self.songsContainer.SetActive(true);
				// Unity defers Destroy to the end of the frame, so the container destroyed above
				// still tests non-null here and is hidden at once.
				if (self.difficultyContainer != null)
				{
					self.difficultyContainer.SetActive(false);
				}
				self.ShowPanels();
				// Leaves the network room; dontStartNetGame is cleared only after this call.
				UNETClient.instance.LeaveRoom();
				self.dontStartNetGame = false;
				self.transitioningState = false;
				if (AssetLoader.instance != null)
				{
					// Song-specific data, whose loading SelectSong starts, is unloaded when an
					// AssetLoader exists.
					AssetLoader.instance.UnloadAllSongSpecificData(true);
				}
				self.controlLock = false;
				GlobalVars.instance.mobileSettingsButton.gameObject.SetActive(true);
				YieldDefault(1);
				return false;
			}
		}
	}
	/// <summary>
	/// Loads one song's banner, CD image and sample once its selection data is ready, applies them,
	/// then unloads that data and counts the song as loaded.
	/// </summary>
	[System.Serializable]
	internal sealed class LoadInAssetsGenerator : GenericGenerator<Coroutine>
	{
		internal SongInfo songInfo;
		internal SongItem songItem;
		internal Transform cd;
		internal SongSelect self;
		
		public LoadInAssetsGenerator(SongInfo songInfoToLoad, SongItem songItemToLoad, Transform cdTransform, SongSelect self_)
		{
			songInfo = songInfoToLoad;
			songItem = songItemToLoad;
			cd = cdTransform;
			self = self_;
		}
		
		public override IEnumerator<Coroutine> GetEnumerator()
		{
			return new LoadInAssetsEnumerator(songInfo, songItem, cd, self);
		}
		
		[System.Serializable]
		internal sealed class LoadInAssetsEnumerator : GenericGeneratorEnumerator<Coroutine>, System.Collections.IEnumerator
		{
			internal string uniqueName;
			internal Texture2D bannerImage;
			internal Texture2D cdImage;
			internal AudioClip sampleClip;
			internal SongInfo songInfo;
			internal SongItem songItem;
			internal Transform cd;
			internal SongSelect self;
			
			public LoadInAssetsEnumerator(SongInfo songInfoToLoad, SongItem songItemToLoad, Transform cdTransform, SongSelect self_)
			{
				songInfo = songInfoToLoad;
				songItem = songItemToLoad;
				cd = cdTransform;
				self = self_;
			}
			
			public override bool MoveNext()
			{
				switch (_state)
				{
				case 0:
					// Without an AssetLoader, the coroutine ends at once and the song is not added
					// to numSongsLoaded.
					if (!(AssetLoader.instance != null))
					{
						YieldDefault(1);
						return false;
					}
					uniqueName = songInfo.GetUniqueName();
					// Waits on the loader's coroutine for this song's selection data, keyed by its
					// unique name and the stereo setting.
					return Yield(2, self.StartCoroutine_Auto(AssetLoader.instance.WaitForSongSelectionDataToLoad(uniqueName, GlobalVars.instance.stereoAudio)));
				case 2:
					// Each asset is optional: a null result leaves the song's existing banner, CD
					// title or sample untouched.
					bannerImage = AssetLoader.instance.GetBannerImage(uniqueName, songInfo.bannerFileName.ToString(), GlobalVars.instance.stereoAudio);
					if (bannerImage != null)
					{
						songInfo.banner = bannerImage;
						songItem.ReplaceBanner();
						// The video screens (only when videos are off) and the info panel are
						// refreshed only when this song is the selected one.
						if (songItem.ID == HelperMethods.Decrypt(self.selectedID))
						{
							if (!GlobalVars.instance.showVideos)
							{
								self.worldScreenController.UpdateVideoScreens();
							}
							SongSelectGUI.instance.ShowSongInfo(HelperMethods.Decrypt(self.selectedID));
						}
					}
					cdImage = AssetLoader.instance.GetCDImage(uniqueName, songInfo.cdFileName.ToString(), GlobalVars.instance.stereoAudio);
					if (cdImage != null)
					{
						self.SetCDTitle(songInfo, cd, cdImage);
					}
					// The sample lookup and the unload use the lower-cased shortTitle as key,
					// while the banner and CD lookups use uniqueName.
					sampleClip = AssetLoader.instance.GetSample(songInfo.shortTitle.ToString().ToLower(), songInfo.sampleFileName.ToString(), GlobalVars.instance.stereoAudio);
					if (sampleClip != null)
					{
						songInfo.sample = sampleClip;
					}
					AssetLoader.instance.UnloadSongSelectionData(songInfo.shortTitle.ToString().ToLower(), false, GlobalVars.instance.stereoAudio);
					// The song is counted even when no asset came back. For example, the twelfth
					// song renames the containers to Songs (12) and CDs (12), updates progress
					// against GetSongsNeededToLoad and repositions the CDs.
					self.numSongsLoaded = self.numSongsLoaded + 1;
					GlobalVars.instance.SetSongProgressDisplay(self.numSongsLoaded, self.GetSongsNeededToLoad());
					self.songsContainer.name = "Songs (" + self.numSongsLoaded + ")";
					self.CDsContainer.name = "CDs (" + self.numSongsLoaded + ")";
					self.PositionCDs();
					YieldDefault(1);
					return false;
				default:
					return false;
				}
			}
		}
	}
	[System.Serializable]
	internal sealed partial class jj : GenericGenerator<Coroutine>
	{
		/// <summary>
		/// Keeps the SongSelect passed in and hands it to a new jk on each enumeration, like the
		/// other generators.
		/// </summary>
		internal SongSelect self;
		
		public jj(SongSelect self_)
		{
			self = self_;
		}
		
		public override IEnumerator<Coroutine> GetEnumerator()
		{
			return new jk(self);
		}
		
		[System.Serializable]
		internal sealed partial class jk : GenericGeneratorEnumerator<Coroutine>, System.Collections.IEnumerator
		{
			/// <summary>
			/// jk's constructor sets only self, so these fields start at their default values
			/// (null, 0 or false).
			/// </summary>
			internal string[] azd;
			internal int aze;
			internal bool azf;
			internal int azg;
			internal int azh;
			internal int azi;
			internal Transform azj;
			internal Transform azk;
			internal SongInfo azl;
			internal SongItem azm;
			internal string azn;
			internal string azo;
			internal int azp;
			internal string azq;
			internal string[] azr;
			internal int azs;
			internal int azt;
			internal string[] azu;
			internal System.Collections.IEnumerator azv;
			internal int azw;
			internal bool azx;
			internal int azy;
			internal int azz;
			internal int baa;
			internal int bab;
			internal int bac;
			internal int bad;
			internal int bae;
			internal Transform baf;
			internal Transform bag;
			internal SongInfo bah;
			internal SongItem bai;
			internal Transform baj;
			internal Transform bak;
			internal SongInfo bal;
			internal SongItem bam;
			internal int ban;
			internal int bao;
			internal int bap;
			internal SongSelect self;
			
			public jk(SongSelect self_)
			{
				self = self_;
			}
		}
	}
}

/*
 * A networked player that carries synced player, venue and score state for one multiplayer game,
 * looked up by its name in UNETClient's game table. OnStartClient runs for every copy of the
 * player: it links the copy to its game, raises the game's activity level and registers the copy
 * in UNETClient.playersByName. OnStartLocalPlayer runs only on the owning client. It binds the
 * global references and sends player info, or asks the server to kill the player when there is no
 * game or the client is in the wrong state. StartNetGame starts a score send every half second,
 * and FinishNetGame stops it and sends a final score. UpdateGUIScores builds a stat string for the
 * server, and it can predict a rival's score from the local note counts.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;

[NetworkSettings(channel = 1, sendInterval = 0.5f)]
[System.Serializable]
public partial class UNETPlayer : NetworkBehaviour {
	//Historical Info
	[SyncVar] public int connectionID = -1;
	[SyncVar] public string playerGOName = string.Empty;
	[SyncVar] public UNETGame.GameState currentGameState = UNETGame.GameState.Lobby;
	/// <summary>
	/// Key looked up in UNETClient.instance.gamesByGameID by both start callbacks to find the game
	/// object.
	/// </summary>
	[SyncVar] public string currentGameName = string.Empty;
	/// <summary>
	/// Not synced; each client resolves it from currentGameName.
	/// </summary>
	public UNETGame currentGame;

	//Player Info
	[SyncVar, Header("Player Info")] public int playerJoinID = -1;	//playerID of current player in game
	[SyncVar] public string playerUser = string.Empty;
	[SyncVar] public string playerName = string.Empty;
	[SyncVar] public string displayPlayerName = string.Empty;
	[SyncVar] public string uniquePlayerName = string.Empty;
	[SyncVar] public int playerSongCount = 0;
	[SyncVar] public int playerBestScore;
	[SyncVar] public float playerBestPercent;
	[SyncVar] public float playerGameScore;
	[SyncVar] public float playerNoteScore;
	[SyncVar] public int playerLevel;
	[SyncVar] public int playerDifficulty;
	[SyncVar] public int playerDifficultyCategory;
	[SyncVar] public int venueID = -1;
	[SyncVar] public string venueUser = string.Empty;
	[SyncVar] public string venueName = string.Empty;
	[SyncVar] public string venuePlayer = string.Empty;
	[SyncVar] public bool playerAvatarCustom;

	//Gameplay Stats
	[SyncVar, Header("Gameplay Stats")]public GameStats currentStats;
	[SyncVar] public bool dupeName;
	[SyncVar] public bool completedSong;
	[SyncVar] public bool playerFinished;
	/// <summary>
	/// Local only; UpdateGUIScores compares it with currentStats.score to detect a new rival score.
	/// </summary>
	public float lastScore = 0;

    #region UNET Server Setup

    //Server-Side Call
    [Command]
	public virtual void CmdSetPlayerInfo(string playerUserIn, string playerNameIn, int playerSongCountIn, float playerBestScoreIn, float playerBestPercentIn, float playerGameScoreIn, float playerNoteScoreIn, int playerLevelIn, int playerDifficultyIn, int playerDifficultyCategoryIn, int venueIDIn, string venueUserIn, string venueNameIn, string venuePlayerIn, bool playerAvatarCustomIn) {
	}

	[Command]
	public virtual void CmdKillPlayer() {
    }

    #endregion

    #region Network Game Setup
    public override void OnStartLocalPlayer() {
		base.OnStartLocalPlayer();

		// ContainsKey guards the indexer, which throws on a missing key.
		GameObject gameGO = (UNETClient.instance.gamesByGameID.ContainsKey(currentGameName) ? UNETClient.instance.gamesByGameID[currentGameName].gameObject : null);

		if (gameGO == null) {
			CallCmdKillPlayer();
			return;
		}

		currentGame = gameGO.GetComponent<UNETGame>();

		// The player may only join from difficulty select or the net lobby; from any other state
		// it asks the server to kill it.
		if (GlobalVars.playerstate != state.difficultyselect && GlobalVars.playerstate != state.netlobby) {
			CallCmdKillPlayer();
			return;
		}

		// Other code reaches the active player and game through these globals.
		GlobalVars.netPlayerCom = this;
		GlobalVars.netGameCom = currentGame;
		currentGame.containsPlayer = true;

		GlobalVars.SendNetplayerInfo();

		StartCoroutine(Communications.instance.GetUserSongData());

		// The countdown starts at the game's gather time. In a local lobby with a timer set, it is
		// lowered to the local remaining time if that is smaller: gather 60, remaining 45 gives
		// 45.
		SongSelect.timeUntilMultiGame = currentGame.gatherTimeRemaining;
		if (currentGame.IsLocalLobby(GlobalVars.venueID) && GlobalVars.instance.timerSelect != 0 && currentGame.gatherTimeRemaining > GlobalVars.timerRemaining)
			SongSelect.timeUntilMultiGame = (float)GlobalVars.timerRemaining;
	}

	/// <summary>
	/// Forwards every argument unchanged to the server command.
	/// </summary>
	public virtual void SendPlayerInfo(string playerUserIn, string playerNameIn, int playerSongCountIn, float playerBestScoreIn, float playerBestPercentIn, float playerGameScoreIn, float playerNoteScoreIn, int playerLevelIn, int playerDifficultyIn, int playerDifficultyCategoryIn, int venueIDIn, string venueUserIn, string venueNameIn, string venuePlayerIn, bool playerAvatarCustomIn) {
		CallCmdSetPlayerInfo(playerUserIn, playerNameIn, playerSongCountIn, playerBestScoreIn, playerBestPercentIn, playerGameScoreIn, playerNoteScoreIn, playerLevelIn, playerDifficultyIn, playerDifficultyCategoryIn, venueIDIn, venueUserIn, venueNameIn, venuePlayerIn, playerAvatarCustomIn);
	}
	#endregion
	#region Gather Lobby Start

	// Called when the player is created across the network
    public override void OnStartClient() {
		base.OnStartClient();

		// Keeps the player object alive across scene loads.
		DontDestroyOnLoad(this.gameObject);

		// Also checks that the stored entry is not null, not only that the key exists.
		GameObject gameGO = (UNETClient.instance.gamesByGameID.ContainsKey(currentGameName) && UNETClient.instance.gamesByGameID[currentGameName] != null ? UNETClient.instance.gamesByGameID[currentGameName].gameObject : null);

		if (gameGO == null)
			return;

		currentGame = gameGO.GetComponent<UNETGame>();
		
		// Local players add 10000 and every player adds 1. Two local players and one remote give
		// 2*10001+1 = 20003.
		if (currentGame.IsLocalLobby(GlobalVars.venueID)) {
			currentGame.localPlayers.Add(connectionID);
			currentGame.gameActivityLevel += 10000;
		}

		// The object is renamed before the name is used as the playersByName key.
		this.gameObject.name = playerGOName;

		currentGame.gameActivityLevel += 1;
		UNETClient.instance.UpdateNetLobby(currentGame.clientGameID, currentGame.songName, currentGame.gameActivityLevel);

		// A name already registered is not replaced, so the first player with that name keeps the
		// entry.
		if (isClient && !UNETClient.instance.playersByName.ContainsKey(this.gameObject.name))
			UNETClient.instance.playersByName.Add(this.gameObject.name, this);
	}
	#endregion

	#region Unique Player Name Generation
	public virtual void GenerateUniqueDisplayName() {
	}
	#endregion

	#region Triggering Things//from Notefield
	public virtual void FinalizeScoreOnServer() {
		playerFinished = true;
	}
	#endregion
	#region Score Sending
	// Local score sent to server
	[Command(channel = 1)]
	public virtual void CmdReceiveScores(ushort notesHitP, ushort notesTotalP, ushort holdsHitP, ushort holdsTotalP, float scoreP) {
	}
	[Command]
	public virtual void CmdReceiveScoresFinal(ushort notesHitP, ushort notesTotalP, ushort holdsHitP, ushort holdsTotalP, float scoreP) {
	}
	[ClientRpc]
	public virtual void RpcSendPlayerInfo() {
		// Every client resends its own info through GlobalVars when the server calls this.
		GlobalVars.SendNetplayerInfo();
	}

	[ClientRpc]
	public virtual void RpcUpdateOtherMultiplayerItem() {
		// Updates the list only while the song select screen exists.
		if (SongSelect.instance != null)
			SongSelect.instance.MultiItemUpdate(playerJoinID, connectionID, playerUser, playerName, displayPlayerName, playerSongCount, playerBestScore, playerBestPercent, playerGameScore, playerNoteScore, playerLevel, playerDifficulty, playerDifficultyCategory, venueID, venueUser, venueName, venuePlayer, playerAvatarCustom);
	}
	
	[ClientRpc]
	public virtual void RpcUpdateMultiplayerItem(int playerJoinIDIn, int connectionIDIn, string playerUserIn, string playerNameIn, string displayPlayerNameIn, int playerSongCountIn, float playerBestScoreIn, float playerBestPercentIn, float playerGameScoreIn, float playerNoteScoreIn, int playerLevelIn, int playerDifficultyIn, int playerDifficultyCategoryIn, int venueIDIn, string venueUserIn, string venueNameIn, string venuePlayerIn, bool playerAvatarCustomIn) {
		if (SongSelect.instance != null)
			SongSelect.instance.MultiItemUpdate(playerJoinIDIn, connectionIDIn, playerUserIn, playerNameIn, displayPlayerNameIn, playerSongCountIn, playerBestScoreIn, playerBestPercentIn, playerGameScoreIn, playerNoteScoreIn, playerLevelIn, playerDifficultyIn, playerDifficultyCategoryIn, venueIDIn, venueUserIn, venueNameIn, venuePlayerIn, playerAvatarCustomIn);
	}
	#endregion

	public virtual void StartNetGame() {
		// Only the owning client sends scores: at once, then every 0.5 s. The method is invoked by
		// name, so renaming it breaks the repeat.
		if (isLocalPlayer)
			InvokeRepeating("SendScoresToServer", 0, 0.5f);

	}
	
	[Command]
	public virtual void CmdSetFinished(bool completedSongIn) {
	}

	public virtual void FinishNetGame(bool completedSongIn) {
		if (isLocalPlayer) {
			// The repeat is cancelled before the final send, so no regular send follows the final
			// score.
			CallCmdSetFinished(completedSongIn);
			CancelInvoke("SendScoresToServer");
			SendScoresToServerFinal();
		}

	}
	public virtual void SendScoresToServer() {
		UpdateGUIScores();
		// Hold ticks are floored into hold notes: 25 ticks with realHoldNoteEvery 4 give 6.
		// Casting to ushort wraps counts above 65535.
		CallCmdReceiveScores((ushort)Evaluation.nonholdsHit, (ushort)Evaluation.nonholdsTotal, (ushort)Evaluation.holdsHit, (ushort)Mathf.FloorToInt(Evaluation.holdsTotal/Notefield.instance.realHoldNoteEvery), Evaluation.score);
	}
	public virtual void SendScoresToServerFinal() {
		UpdateGUIScores();
		CallCmdReceiveScoresFinal((ushort)Evaluation.nonholdsHit, (ushort)Evaluation.nonholdsTotal, (ushort)Evaluation.holdsHit, (ushort)Mathf.FloorToInt(Evaluation.holdsTotal/Notefield.instance.realHoldNoteEvery), Evaluation.score);
	}

	[Command]
	public virtual void CmdSetNetStat(string newNetStat) {
	}

	// Function for syncing the player stat thingy in the middle
	// ONLY called if online
	public virtual void UpdateGUIScores() {
		// Skipped in replays and outside a net game; lastScore is still updated below.
		if (!GlobalVars.replay && GlobalVars.playerstate == state.netgame) {
			float score = currentStats.score;
			if (GlobalVars.instance.useMultiplayerPrediction) {
				if (isLocalPlayer) {
					// The local player shows its live score instead of the synced, delayed one.
					score = Evaluation.score;
				} else {
					// player functionality
					if (lastScore != currentStats.score) {
						if (playerDifficulty == GlobalVars.playerDifficulty) {
							if (!Evaluation.proFail) {
								score += (Evaluation.nonholdsTotal - currentStats.notesTotal) * currentStats.average;
								// Local hold ticks are turned into hold notes before the rival's
								// hold notes are subtracted and holdScore is applied. This mirrors
								// the divisor used for holdsTotal when scores are sent.
								score += (Mathf.FloorToInt(Evaluation.holdsTotal/Notefield.instance.realHoldNoteEvery) - currentStats.holdsTotal) * GlobalVars.instance.holdScore;
							}
						}
					}
				}
			}
			// Prediction goes negative when the rival's counts exceed the local ones, so the score
			// is clamped to 0.
			if (score < 0) score = 0;

			// The rival's own note and hold totals go into the string, not the local ones.
			string currentNetStat = NetworkingHelperMethods.GenerateNetStat(score, currentStats.notesTotal, currentStats.holdsTotal, uniquePlayerName);
			CallCmdSetNetStat(currentNetStat);
		}
		lastScore = currentStats.score;
	}

	public virtual void CalcMissesAndAverage() {
		GameStats tempStats = currentStats;
		// If notesHit exceeds notesTotal, the ushort cast wraps.
		tempStats.misses = (ushort)(currentStats.notesTotal - currentStats.notesHit);
		// Each hold hit counts 1 point, and the rest is averaged over notes hit: score 1020, 20
		// holds, 100 notes gives 10. Zero notes hit gives 0 rather than a division by zero.
		tempStats.average = (currentStats.notesHit==0)?0:((currentStats.score - (currentStats.holdsHit * 1)) / currentStats.notesHit);
		if (tempStats.average < 0) tempStats.average = 0;
		currentStats = tempStats;
	}

	public override void OnNetworkDestroy() {
		// Unregisters the name before the base teardown.
		if (isClient && UNETClient.instance.playersByName.ContainsKey(this.gameObject.name))
			UNETClient.instance.playersByName.Remove(this.gameObject.name);

		base.OnNetworkDestroy();
	}
	[Serializable]
	public struct GameStats {
		public ushort notesHit;
		public ushort notesTotal;
		public ushort holdsHit;
		public ushort holdsTotal;
		public ushort misses;
		public float average;
		public float score;

		public GameStats(ushort notesHit, ushort notesTotal, ushort holdsHit, ushort holdsTotal, ushort misses, float average, float score) {
			this.notesHit = notesHit;
			this.notesTotal = notesTotal;
			this.holdsHit = holdsHit;
			this.holdsTotal = holdsTotal;
			this.misses = misses;
			this.average = average;
			this.score = score;
		}
		public GameStats(GameStats other) {
			this.notesHit = other.notesHit;
			this.notesTotal = other.notesTotal;
			this.holdsHit = other.holdsHit;
			this.holdsTotal = other.holdsTotal;
			this.misses = other.misses;
			this.average = other.average;
			this.score = other.score;
		}
	}
}

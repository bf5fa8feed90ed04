/*
 * Runs one multiplayer song session on both the server and its clients. The server keeps each
 * player's ready, finished and disconnected flags in the synced connectedPlayers list. When every
 * player is ready, it sends a timed music start, and when every player has finished, it marks the
 * game over and tells clients to finalize scores. Clients answer these calls by updating or hiding
 * the lobby listing, entering the game through SongSelect, keeping music in step with the server's
 * start time, and ranking stat strings on the gameplay GUI. Synced fields are changed through the
 * Network* setters, whose dirty bits decide what OnSerialize writes and OnDeserialize reads, so
 * both must keep the same field order and bit values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine.Networking;
using System;

[Serializable]
public class UNETGame : NetworkBehaviour
{
    /// <summary>
    /// Client-side flag. When true, StartNetGameWait starts the repeating UpdateGUIStats refresh
    /// and RpcFinalizeScores cancels it. RpcKillPlayer clears it when the killed connection is this
    /// client's own connection to the server.
    /// </summary>
    public bool containsPlayer;
    /// <summary>
    /// Serves as the key into UNETClient.gamesByGameID, the name of this game object, and the game
    /// ID sent in a KillRoomMessage.
    /// </summary>
    [SyncVar]
    public string serverGameID = string.Empty;
    /// <summary>
    /// Serves as the key this game is listed under in the client lobby through
    /// UNETClient.UpdateNetLobby.
    /// </summary>
    [SyncVar]
    public string clientGameID = string.Empty;
    /// <summary>
    /// Checked against GlobalVars.availableSongs by CheckSongAvailability and passed with every
    /// lobby update.
    /// </summary>
    [SyncVar]
    public string songName = string.Empty;
    /// <summary>
    /// Stays Lobby until RemoveFromLobby sets it to InGame. RpcKillPlayer picks a GUI refresh or a
    /// lobby refresh based on it.
    /// </summary>
    [SyncVar]
    public GameState currentGameState = GameState.Lobby;
    [SyncVar]
    public bool gameFinished;

    /// <summary>
    /// Returned by GetTimeRemainingInGameLobby. CheckTimeRemaining compares it with the local timer
    /// to decide whether to hide the game.
    /// </summary>
    [SyncVar]
    public float gatherTimeRemaining = 30;
    [SyncVar]
    public float serverStartSync;

    /// <summary>
    /// Set by SetPlayerFinished once no entry is left unfinished. ForceFinish reads it to decide
    /// whether to force the remaining players.
    /// </summary>
    [SyncVar]
    public bool allPlayersFinished;
    /// <summary>
    /// Set only by RpcFinalizeScores. It makes the next UpdateGUIStats mark the net stats as final.
    /// </summary>
    bool netGameFinished;
    public int nextPlayerJoinID;
    [Serializable]
    public enum GameState
    {
        Lobby = 0,
        InGame = 1
    }
    /// <summary>
    /// One entry per player in connectedPlayers. Because this is a struct, the code changes an
    /// entry by copying it out, editing the copy and assigning it back through the list indexer.
    /// Editing the copy alone would leave the list unchanged.
    /// </summary>
    [Serializable]
    public struct PlayerInfo
    {
        public string goName;
        public int connectionID;
        public int venueID;
        public string stat;
        public bool ready;
        public bool finished;
        public bool disconnected;
    }
    [Serializable]
    public class SyncListPlayerInfo : SyncListStruct<PlayerInfo>{
        /// <summary>
        /// Writes the fields in a fixed order that DeserializeItem must read in exactly the same
        /// order. The ints travel as packed unsigned values. A venueID of -1 is written as
        /// 4294967295 and cast back to -1 on read, because C# casts are unchecked by default.
        /// </summary>
        public override void SerializeItem(NetworkWriter writer, PlayerInfo item)
        {
            writer.Write(item.goName);
            writer.WritePackedUInt32((uint)item.connectionID);
            writer.WritePackedUInt32((uint)item.venueID);
            writer.Write(item.stat);
            writer.Write(item.ready);
            writer.Write(item.finished);
            writer.Write(item.disconnected);
        }

        public override PlayerInfo DeserializeItem(NetworkReader reader)
        {
            var item = new PlayerInfo();
            item.goName = reader.ReadString();
            item.connectionID = (int)reader.ReadPackedUInt32();
            item.venueID = (int)reader.ReadPackedUInt32();
            item.stat = reader.ReadString();
            item.ready = reader.ReadBoolean();
            item.finished = reader.ReadBoolean();
            item.disconnected = reader.ReadBoolean();
            return item;
        }
    }

    /// <summary>
    /// Server-side latch. PlayerReady ignores reports while it is set, and SetPlayerFinished clears
    /// it so that a later ready round can launch again.
    /// </summary>
    bool netGameLaunch;

    /// <summary>
    /// Set by RpcPlayNetMusic to the server's start time plus half a second. UpdateMusicSync
    /// measures how far the song should be from this value.
    /// </summary>
    double serverNetTimeAtStart;

    public SyncListPlayerInfo connectedPlayers = new SyncListPlayerInfo();
    /// <summary>
    /// Venue IDs in this game. CheckMultiplayerSettings and CheckTimeRemaining scan it for
    /// GlobalVars.venueID.
    /// </summary>
    public SyncListInt connectedVenues = new SyncListInt();

    /// <summary>
    /// Passed to UpdateNetLobby as this game's lobby figure. RpcKillPlayer lowers it by one for
    /// each kill and by 10000 more for a local player, so losing a local player always pushes it to
    /// zero or below and kills the room.
    /// </summary>
    public int gameActivityLevel;

    /// <summary>
    /// Connection IDs of players on this machine. RpcKillPlayer removes an entry when that player
    /// is killed.
    /// </summary>
    public List<int> localPlayers = new List<int>();

    /// <summary>
    /// One shared half-second wait, reused on every poll in StartNetGameWait instead of creating a
    /// new one each time.
    /// </summary>
    private YieldInstruction connectionWait = new WaitForSeconds(0.5f);
    /// <summary>
    /// -1 means no creating venue. IsLocalLobby tests for -1 first, so a venueID of -1 never counts
    /// as local.
    /// </summary>
    [SyncVar]
    public int creatorVenueID = -1;

    public virtual bool IsLocalLobby(int venueID) {
        return creatorVenueID != -1 && creatorVenueID == venueID;
    }
    public virtual float GetTimeRemainingInGameLobby() {
        return gatherTimeRemaining;
    }
    /// <summary>
    /// Marks each entry with this connection as finished, then returns if any entry is still
    /// unfinished. Otherwise it cancels a pending ForceFinish, sets the synced finished flags,
    /// clears the launch latch and sends RpcFinalizeScores. With an empty list, the second loop
    /// finds nothing unfinished, so finalization runs at once. A call made after everyone has
    /// finished repeats the finalization and the RPC.
    /// </summary>
    public virtual void SetPlayerFinished(int connectionID){
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (connectedPlayers[i].connectionID == connectionID){
                var l_playerData = connectedPlayers[i];
                l_playerData.finished = true;
                connectedPlayers[i] = l_playerData;
            }
        }
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (!connectedPlayers[i].finished){
                return;
            }
        }
        CancelInvoke("ForceFinish");
        NetworkallPlayersFinished = true;
        netGameLaunch = false;
        NetworkgameFinished = true;
        CallRpcFinalizeScores();
    }
    /// <summary>
    /// Sets disconnected on the matching entry and then routes it through SetPlayerFinished. This
    /// way a player who left counts toward "all finished" and cannot hold up score finalization.
    /// </summary>
    public virtual void SetPlayerDisconnected(int connectionID){
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (connectedPlayers[i].connectionID == connectionID){
                var l_playerData = connectedPlayers[i];
                l_playerData.disconnected = true;
                connectedPlayers[i] = l_playerData;
                SetPlayerFinished(connectionID);
            }
        }
    }
    /// <summary>
    /// Applied only by the client whose current net game is this object. Other clients holding a
    /// copy of this game ignore it.
    /// </summary>
    [ClientRpc]
    public virtual void RpcUpdateTimeUntilMultiGame(float newTimeRemaining){
        if (GlobalVars.netGameCom != this) return;

        SongSelect.timeUntilMultiGame = newTimeRemaining;
    }
    [ClientRpc]
    public virtual void RpcKillPlayer(int connectionID)
    {
        gameActivityLevel--;
        if(SongSelect.instance != null) SongSelect.instance.MultiItemRemove(connectionID);
        //player left the game while we aren't done. Kill them!
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (connectedPlayers[i].connectionID == connectionID){
                if (localPlayers.Contains(connectedPlayers[i].connectionID)){
                    localPlayers.Remove(connectedPlayers[i].connectionID);
                    gameActivityLevel -= 10000;
                }
            }
        }
        // In game, the rankings are rebuilt. In the lobby, the listing is refreshed with the
        // lowered activity level instead.
        if (currentGameState == GameState.InGame) UpdateGUIStats();

        if (currentGameState == GameState.Lobby) UNETClient.instance.UpdateNetLobby(clientGameID, songName, gameActivityLevel);
        if (connectionToServer != null && connectionID == connectionToServer.connectionId) containsPlayer = false;
        if (gameActivityLevel <= 0) KillRoomOnClient();
    }
    public virtual void ServerKillPlayer(int connectionID){

    }
    [ClientRpc]
    public virtual void RpcRemoveFromLobby(){
        UNETClient.instance.UpdateNetLobby(clientGameID, songName, 0);

        if (!containsPlayer){
            
        }
    }
    /// <summary>
    /// Counts entries from the given venue and returns true as soon as a second one is found. For
    /// venues [5, 3, 5] and venueID 5, it returns true on the third entry. It returns false for an
    /// empty list.
    /// </summary>
    public virtual bool HasMultipleLocalPlayers(int venueID){
        int localCount = 0;
        for (int i = 0; i < connectedPlayers.Count; i++)
        {   
            if (connectedPlayers[i].venueID == venueID){
                localCount++;
                if(localCount > 1) return true;
            }
        }
        return false;
    }
    public virtual bool ShouldSyncMusic(){
        return false;
    }
    public virtual void RemoveRoomFromLobby(){
        RemoveFromLobby();
    }
    /// <summary>
    /// Asks the server, through UNETClient's client, to kill the room named by serverGameID.
    /// </summary>
    public virtual void KillRoomOnClient(){
        var msg = new NFMMessages.KillRoomMessage();
        msg.gameID = serverGameID;
        UNETClient.instance.client.Send(52, msg);
    }
    [ClientRpc]
    public virtual void RpcStartNetGame(){
        if (GlobalVars.netGameCom != this) return;
        if ((GlobalVars.playerstate != state.difficultyselect && GlobalVars.playerstate != state.netlobby) || SongSelect.instance == null || SongSelect.instance.selectedDifficulty == null){
            //player was not on the proper select screen, or songselect has not been initialized? KICK THEM!
            if (GlobalVars.playerstate != state.difficultyselect && GlobalVars.playerstate != state.netlobby) Debug.Log("UNETGame | RpcStartNetGame() | ERROR: Player is not on the right menu to start a netgame. (" + GlobalVars.playerstate + ") Running RPC.KillPlayer and destroying NetGame object.");
            if (SongSelect.instance == null) Debug.Log("UNETGame | RpcStartNetGame() | ERROR: SongSelect's instance is null. Running RPC.KillPlayer and destroying NetGame object.");
            if (SongSelect.instance != null && SongSelect.instance.selectedDifficulty == null) Debug.Log("UNETGame | RpcStartNetGame() | ERROR: SongSelect's selectedDifficulty is null. Running RPC.KillPlayer and destroying NetGame object.");
            if (connectionToServer != null){
               Debug.Log("UNETGame | killed player for null reasons.");
                CallRpcKillPlayer(connectionToServer.connectionId);
                
            }
        }else{
            if (!SongSelect.instance.StartNetGame(this)){
                Debug.Log("UNETGame | RpcStartNetGame() | ERROR: SongSelect's StartNetGame failed. Running RPC.KillPlayer.");
                if (connectionToServer != null) CallRpcKillPlayer(connectionToServer.connectionId);
                else Debug.Log("UNETGame | RpcStartNetGame() | connectionToServer was null.");
            }else{
                StartCoroutine(StartNetGameWait());
            }
        }
    }
    /// <summary>
    /// Polls every half second until the player state is netgame and RenderOptions exists. It then
    /// calls StartNetGame on each listed player that is found in playersByName, is not null, and is
    /// local. Entries missing from the map are skipped rather than awaited.
    /// </summary>
    public virtual IEnumerator StartNetGameWait(){
        //wait until we are in the netgame so that RenderOptions.instance is non-null.
        while (GlobalVars.playerstate != state.netgame || RenderOptions.instance == null) yield return connectionWait;

        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (!UNETClient.instance.playersByName.ContainsKey(connectedPlayers[i].goName)) continue;
            if (UNETClient.instance.playersByName[connectedPlayers[i].goName] == null) continue;

            if (UNETClient.instance.playersByName[connectedPlayers[i].goName].isLocalPlayer){
                UNETClient.instance.playersByName[connectedPlayers[i].goName].StartNetGame();
            }
        }
        // Rankings refresh four times a second from the moment the game starts until
        // RpcFinalizeScores cancels the refresh.
        if (containsPlayer) InvokeRepeating("UpdateGUIStats", 0, 0.25f);
    }
    /// <summary>
    /// Server-side. Switches the synced state to InGame, then has every client report zero for this
    /// game so it drops out of their lobby lists.
    /// </summary>
    public virtual void RemoveFromLobby()
    {
        NetworkcurrentGameState = GameState.InGame;
        CallRpcRemoveFromLobby();
    }
    /// <summary>
    /// Uses the same lookup as StartNetGameWait, forwarding score updates only to local players.
    /// Stat rankings are skipped during a replay.
    /// </summary>
    public virtual void UpdateGUIScores()
    {
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (!UNETClient.instance.playersByName.ContainsKey(connectedPlayers[i].goName)) continue;
            if (UNETClient.instance.playersByName[connectedPlayers[i].goName] == null) continue;
            if (UNETClient.instance.playersByName[connectedPlayers[i].goName].isLocalPlayer){
                UNETClient.instance.playersByName[connectedPlayers[i].goName].UpdateGUIScores();
            }
        }
        if (!GlobalVars.replay) UpdateGUIStats();
    }
    /// <summary>
    /// Builds a list of every player's stat string, highest first by string comparison, then ranks
    /// this client's own entry and hands the list to the GUI. It does nothing unless the player
    /// state is netgame and GameplayGUI exists.
    /// </summary>
    public virtual void UpdateGUIStats()
    {
        if(GlobalVars.playerstate == state.netgame && GameplayGUI.instance != null){
            List<string> sorted = new List<string>();
            // Index of this client's entry in connectedPlayers. It stays 0 if no entry matches
            // GlobalVars.netPlayerCom.connectionID.
            int myIndex = 0;
            for (int i = 0; i < connectedPlayers.Count; i++)
            {
                if (GlobalVars.netPlayerCom != null){
                    if (connectedPlayers[i].connectionID == GlobalVars.netPlayerCom.connectionID) myIndex = i;
                }
                int index = sorted.Count;
                for (int j = 0; j < sorted.Count; j++)
                {
                    // The insert position is the first index whose entry compares lower than the
                    // new stat, or the end if none does, so the list runs highest first.
                    if (sorted[j].CompareTo(connectedPlayers[i].stat) < 0){
                        index = j;
                        break;
                    }
                }
                // The comparison is on text, not numbers. Stats "10", "9", "2" insert as [10],
                // then [9, 10], then [9, 2, 10], because "2" sorts above "10".
                sorted.Insert(index, connectedPlayers[i].stat);
            }
            // The loop keeps going after a match, so ties take the last equal position. With
            // sorted [9, 9, 2] and an own stat of 9, playerRank becomes 2.
            for (int i = 0; i < sorted.Count; i++)
            {
                if (GlobalVars.netPlayerCom != null){
                    if (connectedPlayers[myIndex].stat == sorted[i]) GameplayGUI.playerRank = i + 1;
                }
            }
            GameplayGUI.instance.playerNetStats = sorted;
            GameplayGUI.instance.UpdateNetstats();
            // Set after RpcFinalizeScores, so the GUI receives the final list together with the
            // finalize flag.
            if (netGameFinished) GameplayGUI.finalizeNetstats = true;
        }
    }
    /// <summary>
    /// Runs every quarter second after RpcPlayNetMusic. It starts playback if music player 1 is
    /// idle, then works out where the song should be now and resyncs while the song is young.
    /// </summary>
    public virtual void UpdateMusicSync()
    {
        if(SoundManager.instance == null || RenderOptions.instance == null || GlobalVars.netPlayerCom == null || GlobalVars.netPlayerCom.connectionToServer == null){
            return;
        }
        if (SoundManager.instance.musicPlayer[1].isPlaying == false) Invoke("PlayMusic", GlobalVars.instance.audioOffset);
        byte l_error;
        // GetCurrentRtt reports the round trip in milliseconds, so dividing by 1000 and by 2 gives
        // a one-way delay in seconds. An RTT of 80 gives 0.04.
        float clientToServerTime = NetworkTransport.GetCurrentRtt(GlobalVars.netPlayerCom.connectionToServer.hostId, GlobalVars.netPlayerCom.connectionToServer.connectionId, out l_error) / 1000f / 2;
        // Expected song position is the precise time now, minus the start time, minus the one-way
        // delay. For example, 101.30 - 100.50 - 0.04 = 0.76 seconds. A negative result means the
        // start has not come yet and is clamped to zero.
        double l_time = UNETTime.GetTimePrecise() - serverNetTimeAtStart - clientToServerTime;
        if (l_time < 0) l_time = 0;
        // Resyncs only within four seconds of level load and while the song is under three seconds
        // in. A position of zero mutes player 1 and restarts a single one-second unmute timer.
        if (PreciseTime.timeSinceLevelLoad <= 4 && l_time < 3){
            StartCoroutine(RenderOptions.instance.UpdateMusic(l_time));
            if (l_time == 0) {
                SoundManager.instance.musicPlayer[1].mute = true;
                CancelInvoke("UnmuteMusicPlayer");
                Invoke("UnmuteMusicPlayer", 1);
            }
        }
        // Once more than eight beats have played, the repeating sync stops for good.
        if (RenderOptions.beatsElapsed > 8) CancelInvoke("UpdateMusicSync");
    }
    /// <summary>
    /// Retries every tenth of a second until RenderOptions exists, then starts the music coroutine.
    /// </summary>
    public virtual void PlayMusic(){
        if (RenderOptions.instance == null) Invoke("PlayMusic", 0.1f);
        else StartCoroutine(RenderOptions.instance.StartMusic());
    }
    /// <summary>
    /// Starts the fade-in on player 1 and clears the mute that UpdateMusicSync set.
    /// </summary>
    public virtual void UnmuteMusicPlayer(){
        SoundManager.instance.FadeInMusic(1, 1);
        SoundManager.instance.musicPlayer[1].mute = false;
    }
    /// <summary>
    /// Every client runs this when the game object appears. DontDestroyOnLoad keeps the object
    /// alive through the scene change from song select into the game. The three coroutines can each
    /// hide the game from the lobby by reporting zero.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();
        DontDestroyOnLoad(gameObject);

        //if the name is not on the available songs list, remove this game from the lobby
        StartCoroutine(CheckSongAvailability());

        //if the game isn't allowed to gather multiple people at specific venues, and no venue cares to play world, remove this game from the lobby
        StartCoroutine(CheckMultiplayerSettings());

        StartCoroutine(CheckTimeRemaining());

        UNETClient.instance.UpdateNetLobby(clientGameID, songName, gameActivityLevel);

        // Registered only once per serverGameID, and the object is renamed to that ID.
        if (isClient && !UNETClient.instance.gamesByGameID.ContainsKey(serverGameID)) UNETClient.instance.gamesByGameID.Add(serverGameID, this);
        gameObject.name = serverGameID;
    }
    /// <summary>
    /// Waits frame by frame until SongSelect has loaded all songs. The game is then hidden if its
    /// song is not available locally.
    /// </summary>
    public virtual IEnumerator CheckSongAvailability (){
        while(SongSelect.instance == null || !SongSelect.instance.allSongsLoaded){
            yield return null;
        }
        if (!GlobalVars.availableSongs.ContainsKey(songName)) UNETClient.instance.UpdateNetLobby(clientGameID, songName, 0);
    }
    /// <summary>
    /// Finishes within its first step. It hides the game when multiplayer is off, or when online
    /// play is off and no venue in the game matches this venue.
    /// </summary>
    public virtual IEnumerator CheckMultiplayerSettings (){
        bool l_sameVenue = false;
        for (int i = 0; i < connectedVenues.Count; i++)
        {
            if (GlobalVars.venueID == connectedVenues[i]) l_sameVenue = true;
        }
        if (!GlobalVars.instance.multiEnabled || (!GlobalVars.instance.multiOnlineEnabled && !l_sameVenue)) UNETClient.instance.UpdateNetLobby(clientGameID, songName, 0);
        yield break;
    }
    /// <summary>
    /// Applies only when a timer is selected and this venue is not among the game's venues. For
    /// example, a local timerRemaining of 20 against a gather time of 30 hides the game. A local
    /// timer of 0 never hides it.
    /// </summary>
    public virtual IEnumerator CheckTimeRemaining(){
        if (GlobalVars.instance.timerSelect != 0){
            while(SongSelect.instance == null || !SongSelect.instance.allSongsLoaded){
                yield return null;
            }
            bool l_sameVenue = false;
            for (int i = 0; i < connectedVenues.Count; i++)
            {
                if (GlobalVars.venueID == connectedVenues[i]) l_sameVenue = true;
            }
            if (!l_sameVenue){
                //if we are in a different venue, compare the guesstimated time remaining.
                float l_timeRemainingInNetGame = GetTimeRemainingInGameLobby();
                if (GlobalVars.timerRemaining != 0 && GlobalVars.timerRemaining < l_timeRemainingInNetGame) UNETClient.instance.UpdateNetLobby(clientGameID, songName, 0);
            }
        }
    }

    /// <summary>
    /// Server-side. Marks the reporting player ready, and once every entry is ready, latches
    /// netGameLaunch, schedules the music start and resets all ready flags so a later round needs
    /// fresh reports. An empty list passes the ready check and launches at once.
    /// </summary>
    public virtual void PlayerReady(int playerConnectionID)
    {
        //if netGameLaunch is already true, just reject this packet.
        if (netGameLaunch) return;
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (playerConnectionID == connectedPlayers[i].connectionID) {
                var l_playerData = connectedPlayers[i];
                l_playerData.ready = true;
                connectedPlayers[i] = l_playerData;
            }
        }
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (!connectedPlayers[i].ready) {
                return;//not all players are ready, yet.
            }
        }
        //everyone's ready, launch the game
        netGameLaunch = true;
        
        StartCoroutine(SendNetGameMusicToClients());
        
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            var l_playerData = connectedPlayers[i];
            l_playerData.ready = false;
            connectedPlayers[i] = l_playerData;
        }
    }
    /// <summary>
    /// After a quarter-second pause, sends the server's precise time to clients, who use it as the
    /// base for the song start.
    /// </summary>
    public virtual IEnumerator SendNetGameMusicToClients(){
        //give people a quarter second to get into the game!

        yield return new WaitForSeconds(0.25f);
        double currentServerNetTime = UNETTime.GetTimePrecise();
        CallRpcPlayNetMusic(currentServerNetTime);
    }
    /// <summary>
    /// Marks the player finished. A completed song (re)starts a five-second ForceFinish countdown,
    /// and each new completion pushes it back. A player who did not complete the song does not
    /// start the countdown.
    /// </summary>
    public virtual void PlayerFinished(int connectionID, bool completedSong){
        Debug.Log(DateTime.Now.ToString("MM/dd/yy H:mm:ss zzz") + ": UNETGame | PlayerFinished | Player connectionID#" + connectionID + " reports a finish.");
        SetPlayerFinished(connectionID);
        if (completedSong){
            Debug.Log(DateTime.Now.ToString("MM/dd/yy H:mm:ss zzz") + ": UNETGame | PlayerFinished | Player completed the track. FORCING FINISH IN 5 SECONDS.");
            CancelInvoke("ForceFinish");
            Invoke("ForceFinish", 5f);
        }else{
            Debug.Log(DateTime.Now.ToString("MM/dd/yy H:mm:ss zzz") + ": UNETGame | PlayerFinished | Player did not complete the track. Will not force a finish.");
        }
    }
    /// <summary>
    /// If players are still unfinished when the countdown runs out, each one is marked finished.
    /// The last such call makes SetPlayerFinished finalize the scores.
    /// </summary>
    public virtual void ForceFinish(){
        Debug.Log(DateTime.Now.ToString("MM/dd/yy H:mm:ss zzz") + ": UNETGame | ForceFinish | serverGameID = " + serverGameID);
        if (allPlayersFinished) Debug.Log(DateTime.Now.ToString("MM/dd/yy H:mm:ss zzz") + ": UNETGame | ForceFinish | all players finished");
        else{
            Debug.Log(DateTime.Now.ToString("MM/dd/yy H:mm:ss zzz") + ": UNETGame | ForceFinish | Not all players have finished the game, but some have been waiting. Forcing score finalization.");
            for (int i = 0; i < connectedPlayers.Count; i++)
            {
                if (!connectedPlayers[i].finished) SetPlayerFinished(connectedPlayers[i].connectionID);
            }
        }
    }
    [ClientRpc]
    public virtual void RpcPlayNetMusic(double currentServerNetTime){
        if (GlobalVars.netGameCom != this) return;
        serverNetTimeAtStart = currentServerNetTime;
        serverNetTimeAtStart += 0.5f;//delay song start by half a second
        Debug.Log("LOG_ONLY: UNETGame | RpcStartNetGame() | time: " + serverNetTimeAtStart);
        
        InvokeRepeating("UpdateMusicSync", 0, 0.25f);
    }


    [ClientRpc]
    public virtual void RpcFinalizeScores() {
        if (GlobalVars.netGameCom != this) return;
        if (containsPlayer) CancelInvoke("UpdateGUIStats");
        netGameFinished = true;

        UpdateGUIStats();
    }
    /// <summary>
    /// Removes this game from the lobby listing and from gamesByGameID, if they still hold it,
    /// before the base cleanup runs.
    /// </summary>
    public override void OnNetworkDestroy()
    {
        //if the game is still in our list, remove it!
        if (UNETClient.instance.gameLobbyNamesAndNumPlayers.ContainsKey(clientGameID)) UNETClient.instance.UpdateNetLobby(clientGameID, songName, 0);
        //if the server called it, remove it from the dictionary because we have no instance here (this probably won't happen)
        if (isClient && UNETClient.instance.gamesByGameID.ContainsKey(serverGameID)) UNETClient.instance.gamesByGameID.Remove(serverGameID);
        base.OnNetworkDestroy();
    }

    /// <summary>
    /// Each Network* setter passes its own bit to SetSyncVar, which marks the field dirty for
    /// OnSerialize. The bits must match the masks in OnSerialize and OnDeserialize. Assigning the
    /// plain field sets no bit.
    /// </summary>
    public string NetworkserverGameID
    {
        get {
            return serverGameID;
        }
        [param: In]
        set {
            SetSyncVar(value, ref serverGameID, 1u);
        }
    }

    public string NetworkclientGameID
    {
        get {
            return clientGameID;
        }
        [param: In]
        set {
            SetSyncVar(value, ref clientGameID, 2u);
        }
    }

    public string NetworksongName
    {
        get {
            return songName;
        }
        [param: In]
        set {
            SetSyncVar(value, ref songName, 4u);
        }
    }

    public UNETGame.GameState NetworkcurrentGameState
    {
        get {
            return currentGameState;
        }
        [param: In]
        set {
            SetSyncVar(value, ref currentGameState, 8u);
        }
    }

    public bool NetworkgameFinished
    {
        get {
            return gameFinished;
        }
        [param: In]
        set {
            SetSyncVar(value, ref gameFinished, 16u);
        }
    }

    public float NetworkgatherTimeRemaining
    {
        get {
            return gatherTimeRemaining;
        }
        [param: In]
        set {
            SetSyncVar(value, ref gatherTimeRemaining, 32u);
        }
    }

    public float NetworkserverStartSync
    {
        get {
            return serverStartSync;
        }
        [param: In]
        set {
            SetSyncVar(value, ref serverStartSync, 64u);
        }
    }

    public bool NetworkallPlayersFinished
    {
        get {
            return allPlayersFinished;
        }
        [param: In]
        set {
            SetSyncVar(value, ref allPlayersFinished, 128u);
        }
    }

    /// <summary>
    /// Uses bit 1024 because OnSerialize uses 256 and 512 for connectedPlayers and connectedVenues.
    /// </summary>
    public int NetworkcreatorVenueID
    {
        get {
            return creatorVenueID;
        }
        [param: In]
        set {
            SetSyncVar(value, ref creatorVenueID, 1024u);
        }
    }

    /// <summary>
    /// IDs for the two synced lists and six RPCs. Each Call* method writes one into its message,
    /// and the static constructor registers the matching receiver under it, so both ends must agree
    /// on the values.
    /// </summary>
    static int kListconnectedPlayers = 173603653;
    static int kListconnectedVenues = 32746481;
    static int kRpcRpcUpdateTimeUntilMultiGame = 1371868211;
    static int kRpcRpcKillPlayer = 1771722799;
    static int kRpcRpcRemoveFromLobby = -220551208;
    static int kRpcRpcStartNetGame = 2036798653;
    static int kRpcRpcPlayNetMusic = 903252524;
    static int kRpcRpcFinalizeScores = 107264559;

    /// <summary>
    /// Receivers run only when a client is active. Otherwise they log an error and return. The list
    /// handler applies the incoming change to connectedPlayers.
    /// </summary>
    protected static void InvokeSyncListconnectedPlayers(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList connectedPlayers called on server.");
            return;
        }
        ((UNETGame)obj).connectedPlayers.HandleMsg(reader);
    }

    protected static void InvokeSyncListconnectedVenues(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList connectedVenues called on server.");
            return;
        }
        ((UNETGame)obj).connectedVenues.HandleMsg(reader);
    }

    /// <summary>
    /// Reads the argument with the same type and order that CallRpcUpdateTimeUntilMultiGame wrote
    /// it.
    /// </summary>
    protected static void InvokeRpcRpcUpdateTimeUntilMultiGame(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcUpdateTimeUntilMultiGame called on server.");
            return;
        }
        ((UNETGame)obj).RpcUpdateTimeUntilMultiGame(reader.ReadSingle());
    }

    /// <summary>
    /// The connection ID arrives as a packed unsigned value and is cast back to int.
    /// </summary>
    protected static void InvokeRpcRpcKillPlayer(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcKillPlayer called on server.");
            return;
        }
        ((UNETGame)obj).RpcKillPlayer((int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcRemoveFromLobby(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcRemoveFromLobby called on server.");
            return;
        }
        ((UNETGame)obj).RpcRemoveFromLobby();
    }

    protected static void InvokeRpcRpcStartNetGame(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcStartNetGame called on server.");
            return;
        }
        ((UNETGame)obj).RpcStartNetGame();
    }

    protected static void InvokeRpcRpcPlayNetMusic(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcPlayNetMusic called on server.");
            return;
        }
        ((UNETGame)obj).RpcPlayNetMusic(reader.ReadDouble());
    }

    protected static void InvokeRpcRpcFinalizeScores(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcFinalizeScores called on server.");
            return;
        }
        ((UNETGame)obj).RpcFinalizeScores();
    }

    /// <summary>
    /// Senders run only when the server is active. Each message holds two short header values, the
    /// RPC ID, this object's netId and then the arguments, and it goes out on channel 0 through
    /// SendRPCInternal.
    /// </summary>
    public void CallRpcUpdateTimeUntilMultiGame(float newTimeRemaining)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcUpdateTimeUntilMultiGame called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcUpdateTimeUntilMultiGame);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(newTimeRemaining);
        SendRPCInternal(networkWriter, 0, "RpcUpdateTimeUntilMultiGame");
    }

    public void CallRpcKillPlayer(int connectionID)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcKillPlayer called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcKillPlayer);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)connectionID);
        SendRPCInternal(networkWriter, 0, "RpcKillPlayer");
    }

    public void CallRpcRemoveFromLobby()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcRemoveFromLobby called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcRemoveFromLobby);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 0, "RpcRemoveFromLobby");
    }

    public void CallRpcStartNetGame()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcStartNetGame called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcStartNetGame);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 0, "RpcStartNetGame");
    }

    public void CallRpcPlayNetMusic(double currentServerNetTime)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcPlayNetMusic called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcPlayNetMusic);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(currentServerNetTime);
        SendRPCInternal(networkWriter, 0, "RpcPlayNetMusic");
    }

    public void CallRpcFinalizeScores()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcFinalizeScores called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcFinalizeScores);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 0, "RpcFinalizeScores");
    }

    private void UNetVersion()
    {
    }

    /// <summary>
    /// Registers each RPC receiver and list handler under its ID, so messages arriving for this
    /// type reach the matching Invoke method. The type is also registered with NetworkCRC.
    /// </summary>
    static UNETGame()
    {
        RegisterRpcDelegate(typeof(UNETGame), kRpcRpcUpdateTimeUntilMultiGame, new CmdDelegate(InvokeRpcRpcUpdateTimeUntilMultiGame));
        RegisterRpcDelegate(typeof(UNETGame), kRpcRpcKillPlayer, new CmdDelegate(InvokeRpcRpcKillPlayer));
        RegisterRpcDelegate(typeof(UNETGame), kRpcRpcRemoveFromLobby, new CmdDelegate(InvokeRpcRpcRemoveFromLobby));
        RegisterRpcDelegate(typeof(UNETGame), kRpcRpcStartNetGame, new CmdDelegate(InvokeRpcRpcStartNetGame));
        RegisterRpcDelegate(typeof(UNETGame), kRpcRpcPlayNetMusic, new CmdDelegate(InvokeRpcRpcPlayNetMusic));
        RegisterRpcDelegate(typeof(UNETGame), kRpcRpcFinalizeScores, new CmdDelegate(InvokeRpcRpcFinalizeScores));
        RegisterSyncListDelegate(typeof(UNETGame), kListconnectedPlayers, new CmdDelegate(InvokeSyncListconnectedPlayers));
        RegisterSyncListDelegate(typeof(UNETGame), kListconnectedVenues, new CmdDelegate(InvokeSyncListconnectedVenues));
        NetworkCRC.RegisterBehaviour("UNETGame", 0);
    }

    /// <summary>
    /// Binds both synced lists to this object and their IDs, so list changes are sent and received
    /// for this instance.
    /// </summary>
    private void Awake()
    {
        connectedPlayers.InitializeBehaviour(this, kListconnectedPlayers);
        connectedVenues.InitializeBehaviour(this, kListconnectedVenues);
    }

    /// <summary>
    /// With forceAll, writes every field in a fixed order and returns true. Otherwise it writes the
    /// dirty mask once, just before the first changed field, then each changed field in bit order.
    /// Dirty bits 8 and 16 (mask 24) write 24, the game state as an int, and gameFinished.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.Write(serverGameID);
            writer.Write(clientGameID);
            writer.Write(songName);
            writer.Write((int)currentGameState);
            writer.Write(gameFinished);
            writer.Write(gatherTimeRemaining);
            writer.Write(serverStartSync);
            writer.Write(allPlayersFinished);
            Unity.GeneratedNetworkCode._WriteStructSyncListPlayerInfo_UNETGame(writer, this.connectedPlayers);
            SyncListInt.WriteInstance(writer, this.connectedVenues);
            writer.WritePackedUInt32((uint)creatorVenueID);
            return true;
        }
        bool result = false;
        if ((syncVarDirtyBits & 1u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(serverGameID);
        }
        if ((syncVarDirtyBits & 2u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(clientGameID);
        }
        if ((syncVarDirtyBits & 4u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(songName);
        }
        if ((syncVarDirtyBits & 8u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write((int)currentGameState);
        }
        if ((syncVarDirtyBits & 16u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(gameFinished);
        }
        if ((syncVarDirtyBits & 32u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(gatherTimeRemaining);
        }
        if ((syncVarDirtyBits & 64u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(serverStartSync);
        }
        if ((syncVarDirtyBits & 128u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(allPlayersFinished);
        }
        if ((syncVarDirtyBits & 256u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            Unity.GeneratedNetworkCode._WriteStructSyncListPlayerInfo_UNETGame(writer, this.connectedPlayers);
        }
        if ((syncVarDirtyBits & 512u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            SyncListInt.WriteInstance(writer, this.connectedVenues);
        }
        if ((syncVarDirtyBits & 1024u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.WritePackedUInt32((uint)creatorVenueID);
        }
        // When nothing is dirty, only the mask is written and the method returns false.
        if (!result)
        {
            writer.WritePackedUInt32(syncVarDirtyBits);
        }
        return result;
    }

    /// <summary>
    /// The initial state reads every field in the order OnSerialize wrote it with forceAll. Later
    /// updates read the mask, then only the fields whose bits are set, in the same ascending bit
    /// order. A mask of 24 reads currentGameState and then gameFinished.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            serverGameID = reader.ReadString();
            clientGameID = reader.ReadString();
            songName = reader.ReadString();
            currentGameState = (GameState)reader.ReadInt32();
            gameFinished = reader.ReadBoolean();
            gatherTimeRemaining = reader.ReadSingle();
            serverStartSync = reader.ReadSingle();
            allPlayersFinished = reader.ReadBoolean();
            Unity.GeneratedNetworkCode._ReadStructSyncListPlayerInfo_UNETGame(reader, connectedPlayers);
            SyncListInt.ReadReference(reader, connectedVenues);
            creatorVenueID = (int)reader.ReadPackedUInt32();
            return;
        }

        int num = (int)reader.ReadPackedUInt32();
        if ((num & 1) != 0)
        {
            serverGameID = reader.ReadString();
        }
        if ((num & 2) != 0)
        {
            clientGameID = reader.ReadString();
        }
        if ((num & 4) != 0)
        {
            songName = reader.ReadString();
        }
        if ((num & 8) != 0)
        {
            currentGameState = (GameState)reader.ReadInt32();
        }
        if ((num & 16) != 0)
        {
            gameFinished = reader.ReadBoolean();
        }
        if ((num & 32) != 0)
        {
            gatherTimeRemaining = reader.ReadSingle();
        }
        if ((num & 64) != 0)
        {
            serverStartSync = reader.ReadSingle();
        }
        if ((num & 128) != 0)
        {
            allPlayersFinished = reader.ReadBoolean();
        }
        if ((num & 256) != 0)
        {
            Unity.GeneratedNetworkCode._ReadStructSyncListPlayerInfo_UNETGame(reader, this.connectedPlayers);
        }
        if ((num & 512) != 0)
        {
            SyncListInt.ReadReference(reader, this.connectedVenues);
        }
        if ((num & 1024) != 0)
        {
            creatorVenueID = (int)reader.ReadPackedUInt32();
        }
    }
}

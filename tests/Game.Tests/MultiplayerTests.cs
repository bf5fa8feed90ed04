using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Web;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

/// <summary>
/// Multiplayer. The multiplayer server is played here: the test completes the connection, reads what the
/// game sent (NetworkClient.sent) and hands it what the server would send: the game and player objects it spawns,
/// their state (written by the game's own OnSerialize), its calls on them and its messages. The game's web server
/// answers nothing until the test has the game go online.
/// </summary>
public class MultiplayerTests : IDisposable
{
	const int Second = 60;
	const int Venue = 23; // the venue that the game stores for itself (GlobalVars.GetVenueID)
	const string Song = "Starter"; // the short title of the one song of StreamingAssets
	const string GameID = "7";
	const string Room = Song + "***" + GameID;

	readonly TestServer web;
	UNETGame server; // the server's own copy of the room, which writes the state that it sends
	UNETGame game; // the room as spawned here
	UNETPlayer serverPlayer; // the server's own copy of this machine's player

	public MultiplayerTests()
	{
		Fresh();
		web = new TestServer(false);
	}

	public void Dispose()
	{
		web.Dispose();
		Fresh();
	}

	/// <summary>What an earlier game in this process left of the network (the stand-in's clients and messages, which
	/// FreshProcess does not put back) and, for a new start within a test, of the connection; as a new process has it.</summary>
	static void Fresh()
	{
		foreach (NetworkClient client in NetworkClient.allClients.ToArray())
			client.Shutdown();
		NetworkClient.sent.Clear();
		GlobalVars.online = false;
		SongSelect.timeUntilMultiGame = 0;
	}

	[Fact]
	public void GoingOnlineConnectsAndRegistersTheMachine()
	{
		TestGame.StartToSongSelect();
		Assert.False(GlobalVars.online);

		// The game's next address check finds its server: it goes online and connects to the multiplayer server.
		web.Online();
		TestGame.RunUntil(() => UNETClient.instance.client != null, 60 * Second, "a connection to the multiplayer server");
		Assert.True(GlobalVars.online);
		Assert.False(GlobalVars.onServer);
		NetworkClient.SimulateConnect();

		Assert.True(GlobalVars.onServer);
		Assert.Equal(NFMMessages.RegisterMachine, NetworkClient.sent.Single().msgType);
		Assert.Equal(GlobalVars.machineID, Read<NFMMessages.RegisterMachineMessage>(NFMMessages.RegisterMachine).machineID);
		// Song select shows that it looks for games.
		Assert.Equal(Lang.Str("select_searchinggames"), Scenes.songSelectGUI.textMultiRoom.text);
	}

	[Fact]
	public void AFailedConnectionIsTriedAgainThirtySecondsAfterTheLastAttempt()
	{
		TestGame.StartToSongSelect();
		web.Online();
		TestGame.RunUntil(() => UNETClient.instance.client != null, 60 * Second, "a connection to the multiplayer server");
		float attempt = Time.unscaledTime;

		// The server does not answer: the attempt times out and the client is stopped.
		NetworkClient.SimulateDisconnect();
		Assert.Null(UNETClient.instance.client);
		Assert.False(GlobalVars.onServer);
		EngineHost.RunUntil(() => UNETClient.instance.client != null, (int)((attempt + 29 - Time.unscaledTime) * Second));
		Assert.Null(UNETClient.instance.client);
		TestGame.RunUntil(() => UNETClient.instance.client != null, 20 * Second, "the next attempt");
		Assert.True(Time.unscaledTime - attempt >= 30);
	}

	[Fact]
	public void JoiningASongsRoomSendsItsNameAndTime()
	{
		Connect();

		// No timer: the time left is sent as -1.
		Tap(9);
		TestGame.RunUntil(() => GlobalVars.playerstate == state.difficultyselect, 10 * Second, "difficulty select");
		NFMMessages.JoinOrCreateRoomMessage join = Read<NFMMessages.JoinOrCreateRoomMessage>(NFMMessages.JoinOrCreateRoom);
		Assert.Equal(Song, join.songName);
		Assert.Equal(Venue, join.venueID);
		Assert.Equal(-1f, join.localTimeRemaining);

		// A timed machine sends the time its player has left, with the time to choose a difficulty.
		Back();
		TestGame.RunUntil(() => GlobalVars.playerstate == state.songselect && !SongSelect.instance.controlLock, 10 * Second, "the song wheel");
		NetworkClient.sent.Clear();
		GlobalVars.instance.timerSelect = 60;
		GlobalVars.timerRemaining = 42.5;
		Tap(9);
		TestGame.RunUntil(() => GlobalVars.playerstate == state.difficultyselect, 10 * Second, "difficulty select");
		join = Read<NFMMessages.JoinOrCreateRoomMessage>(NFMMessages.JoinOrCreateRoom);
		Assert.Equal(Song, join.songName);
		Assert.Equal(42.5f + GlobalVars.timerDifficulty, join.localTimeRemaining);
	}

	[Fact]
	public void OtherMachinesRoomsShowOnSongSelectWhenTheirSongIsHere()
	{
		Connect();
		SongItem item = SongSelect.instance.songTransforms[0].GetComponent<SongItem>();
		Assert.False(item.multiIcon.gameObject.activeSelf);

		// Rooms of other venues: one for this song with two players, one for a song this machine does not have.
		SpawnRoom(20, "8", Song, 40, Player("ann", 2, 40), Player("bob", 3, 40));
		UNETGame room = game;
		SpawnRoom(30, "9", "Unknown", 41, Player("cid", 4, 41));
		EngineHost.RunFrames(1);
		Assert.Equal(new[] { Song + "***8" }, UNETClient.instance.gameLobbyNamesSortedByNumPlayers);
		Assert.Equal(Song, Shown(Scenes.songSelectGUI.textMultiRoom.text));
		Assert.Equal(string.Format(Lang.Str("select_holdtojoin_mob"), "2"), Scenes.songSelectGUI.multiplayerSummaryPlayers.text);
		Assert.True(item.multiIcon.gameObject.activeSelf);

		// The server ends the room: song select looks for games again.
		room.OnNetworkDestroy();
		UnityEngine.Object.Destroy(room.gameObject);
		EngineHost.RunFrames(1);
		Assert.Empty(UNETClient.instance.gameLobbyNamesSortedByNumPlayers);
		Assert.Equal(Lang.Str("select_searchinggames"), Scenes.songSelectGUI.textMultiRoom.text);
		Assert.False(item.multiIcon.gameObject.activeSelf);
	}

	[Fact]
	public void LeavingAndClosingARoomAndTheLoginCheckReadBack()
	{
		// (The machine's registration, the room's join and the player's ready read back in the tests of their jobs.)
		Connect();
		UNETClient.instance.RefreshLoginStatus();
		Assert.Equal(GlobalVars.machineID, Read<NFMMessages.CheckLoginStatusMessage>(NFMMessages.CheckLoginStatus).machineID);

		// Into a room of another venue with one other player, and out again: the room is left by its server's id.
		ToLobby(40, Player("rival", 2, 40));
		// The server drops the other player: the lobby no longer shows them.
		CallRpc(game, "kRpcRpcKillPlayer", w => w.WritePackedUInt32(2));
		EngineHost.RunFrames(1);
		Assert.Equal(new[] { "ME" }, LobbyPlayers());
		Back();
		TestGame.RunUntil(() => GlobalVars.playerstate == state.difficultyselect && !SongSelect.instance.controlLock, 10 * Second, "difficulty select");
		Back();
		TestGame.RunUntil(() => GlobalVars.playerstate == state.songselect, 10 * Second, "the song wheel");
		Assert.Equal(GameID, Read<NFMMessages.LeaveRoomMessage>(NFMMessages.LeaveRoom).gameID);
		Assert.Null(GlobalVars.netGameCom);

		// The server drops this machine's player too: with no one left, the game asks it to close the room.
		Assert.DoesNotContain(NetworkClient.sent, m => m.msgType == NFMMessages.KillRoom);
		CallRpc(game, "kRpcRpcKillPlayer", w => w.WritePackedUInt32(1));
		Assert.Equal(GameID, Read<NFMMessages.KillRoomMessage>(NFMMessages.KillRoom).gameID);
	}

	[Fact]
	public void TheServersStartTakesTheLobbyIntoTheNetGame()
	{
		Connect();
		ToLobby(Venue, Player("rival", 2, 40), Player("third", 3, 41));

		// The lobby: the room in the list of games, the other players among the lobby's players (their synced names, shown
		// on the server's call).
		Assert.Equal(new[] { Room }, UNETClient.instance.gameLobbyNamesSortedByNumPlayers);
		Assert.Equal(Song, Shown(Scenes.songSelectGUI.textMultiRoom.text));
		Assert.Equal(new[] { "ME", "RIVAL", "THIRD" }, LobbyPlayers());
		// The server's time until the game starts is counted down on screen.
		CallRpc(game, "kRpcRpcUpdateTimeUntilMultiGame", w => w.Write(12.5f));
		EngineHost.RunFrames(1);
		Assert.StartsWith("12.4", Shown(Scenes.songSelectGUI.textMultiTimeRemaining.text));

		// The server starts the game: song select goes into the net game and says the player is ready once the song is
		// loaded; the server starts the music.
		CallRpc(game, "kRpcRpcStartNetGame", null);
		Assert.Equal(state.netgame, GlobalVars.playerstate);
		TestGame.RunUntil(() => NetworkClient.sent.Any(m => m.msgType == NFMMessages.PlayerReady), 30 * Second, "the player to be ready");
		Assert.Equal(HelperConsts.GAMEPLAY_SCENE, SceneManager.GetActiveScene().buildIndex);
		Assert.Equal(GameID, Read<NFMMessages.PlayerReadyMessage>(NFMMessages.PlayerReady).gameID);
		CallRpc(game, "kRpcRpcPlayNetMusic", w => w.Write(0.0));
		TestGame.RunUntil(() => RenderOptions.instance.ready, 5 * Second, "the song to start");
		Assert.Equal(state.netgame, GlobalVars.playerstate);
		// No player has a stat yet: each shows as P and its place.
		EngineHost.RunFrames(Second / 2);
		Assert.Equal(new[] { "P1", "P2", "P3" }, Scenes.gameplayGUI.multiLobbyPlayers.Take(3).Select(text => Shown(text.text)));

		// The player hits the first note. The players' stats as the server sends them (the list again each time), this
		// player's made by the game from its own score: the game shows them highest first.
		GameplaySong.Tap(0, 0);
		SendStats(0, 1000);
		EngineHost.RunFrames(Second / 2);
		Assert.Equal(2, GameplayGUI.playerRank);
		Assert.Equal(string.Format(Lang.Str("game_multiplayers"), 3), Scenes.gameplayGUI.multiLobbyTitle.text);
		Assert.Equal(new[] { "THIRD", "ME", "RIVAL" }, Scenes.gameplayGUI.multiLobbyPlayers.Take(3).Select(text => Shown(text.text)));
		SendStats(0, 0);
		EngineHost.RunFrames(Second / 2);
		Assert.Equal(1, GameplayGUI.playerRank);
		Assert.Equal(string.Format(Lang.Str("game_multiplayers"), 3), Scenes.gameplayGUI.multiLobbyTitle.text);
		Assert.Equal(new[] { "ME", "THIRD", "RIVAL" }, Scenes.gameplayGUI.multiLobbyPlayers.Take(3).Select(text => Shown(text.text)));

		// The song ends; the results wait for the server's final scores, then show them and count the win.
		TestGame.RunUntil(() => Scenes.evaluationGUI.multiListLabels.text.Contains("#01."), 30 * Second, "the results");
		EngineHost.RunFrames(2 * Second);
		Assert.Equal(0, Communications.lastMultiWin);
		// The game's final score command carried the one note hit and the score that the results keep.
		NetworkReader final = Command(GlobalVars.netPlayerCom, "kCmdCmdReceiveScoresFinal");
		Assert.Equal(1u, final.ReadPackedUInt32());
		final.ReadPackedUInt32(); // the notes passed, the holds hit and the holds passed
		final.ReadPackedUInt32();
		final.ReadPackedUInt32();
		Assert.Equal(Communications.lastScoreSet, final.ReadSingle());
		CallRpc(game, "kRpcRpcFinalizeScores", null);
		TestGame.RunUntil(() => Communications.lastMultiWin == 1, 5 * Second, "the final results");
		Assert.Equal(new[] { "#01. ME", "#02. THIRD", "#03. RIVAL", "" }, Shown(Scenes.evaluationGUI.multiListLabels.text).Split('\n'));
	}

	[Fact]
	public void ADisconnectionFallsBackToASingleGame()
	{
		// The server reports that it dropped the machine while its player waits in the lobby: the game leaves the room
		// and starts the song as a single game.
		Connect();
		ToLobby(Venue, Player("rival", 2, 40));
		NetworkClient.sent.Clear();
		Assert.True(NetworkClient.SimulateMessage(NFMMessages.ServerReportedDisconnection, new NFMMessages.ServerReportedDisconnectionMessage()));
		Assert.False(GlobalVars.onServer);
		Assert.Null(GlobalVars.netGameCom);
		Assert.Equal(state.singlegame, GlobalVars.playerstate);
		Assert.Empty(NetworkClient.sent);
		TestGame.RunUntil(() => SceneManager.GetActiveScene().buildIndex == HelperConsts.GAMEPLAY_SCENE, 10 * Second, "the gameplay scene");
		Assert.Equal(state.singlegame, GlobalVars.playerstate);

		// A room whose game never starts: once its gathering time is over by forceFailedNetgameAfter, the game
		// reconnects to the server and starts a single game.
		Connect();
		ToLobby(Venue, Player("rival", 2, 40));
		NetworkClient client = UNETClient.instance.client;
		float entered = Time.unscaledTime;
		TestGame.RunUntil(() => GlobalVars.playerstate != state.netlobby, 40 * Second, "the end of the lobby");
		Assert.True(Time.unscaledTime - entered > 20 + GlobalVars.instance.forceFailedNetgameAfter - 1);
		Assert.Equal(state.singlegame, GlobalVars.playerstate);
		Assert.False(client.isConnected);
		Assert.False(GlobalVars.onServer);
		TestGame.RunUntil(() => UNETClient.instance.client != null, 10 * Second, "a new connection");

		// A net game whose music the server never starts: after ten ready messages the game leaves the room and plays
		// the song as a single game.
		Connect();
		ToLobby(Venue, Player("rival", 2, 40));
		CallRpc(game, "kRpcRpcStartNetGame", null);
		TestGame.RunUntil(() => RenderOptions.instance && RenderOptions.instance.ready, 30 * Second, "the song to start");
		Assert.Equal(10, NetworkClient.sent.Count(m => m.msgType == NFMMessages.PlayerReady));
		Assert.Equal(GameID, Read<NFMMessages.LeaveRoomMessage>(NFMMessages.LeaveRoom).gameID);
		Assert.Equal(state.singlegame, GlobalVars.playerstate);
		Assert.True(SoundManager.instance.musicPlayer[1].isPlaying);
	}

	[Fact]
	public void TheServersLoginPushLogsInOnlyWithTheCodeThisMachineShows()
	{
		Connect();
		// The player's phone reads the code on the screen: the server's login page for this machine and its password.
		NameValueCollection code = HttpUtility.ParseQueryString(new Uri(ShownQRCode()).Query);
		Assert.Equal(GlobalVars.machineID.ToString(), code["MID"]);

		// The server pushes the player's login: with another password it is refused, with the shown one it logs in.
		PushLogin("not-" + code["MPASS"]);
		EngineHost.RunFrames(5);
		Assert.False(HelperMethods.Decrypt(GlobalVars.playerLogin));
		PushLogin(code["MPASS"]);
		TestGame.RunUntil(() => HelperMethods.Decrypt(GlobalVars.playerLogin), 5 * Second, "the login");
		Assert.Equal(77, GlobalVars.playerID);
		Assert.Equal("Robin", GlobalVars.playerName);
	}

	// ---- the server's part ----

	/// <summary>The server's login push (57) of player 77, Robin, with this machine's password as the server has it.</summary>
	static void PushLogin(string machinePassword)
	{
		string login = string.Join("**", "77", GlobalVars.machineID.ToString(), machinePassword, "robin", "Robin", "0", "1234", "0", "4", "0", "0", "0", "0", "0", "0", "0", "0", "0");
		Assert.True(NetworkClient.SimulateMessage(NFMMessages.SendLoginInfo, new NFMMessages.SendLoginInfoMessage { loginArgs = login }));
	}

	/// <summary>The text of the QR code that the machine shows (its texture's rows run bottom to top).</summary>
	static string ShownQRCode()
	{
		Texture2D texture = (Texture2D)GlobalVars.instance.qrObject.texture;
		Color32[] pixels = texture.GetPixels32();
		int w = texture.width, h = texture.height;
		byte[] gray = new byte[w * h];
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
				gray[y * w + x] = pixels[(h - 1 - y) * w + x].r;
		BinaryBitmap image = new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(gray, w, h, RGBLuminanceSource.BitmapFormat.Gray8)));
		return new QRCodeReader().decode(image).Text;
	}

	/// <summary>Song select of a new player, online, connected to the multiplayer server.</summary>
	void Connect()
	{
		Fresh();
		TestGame.StartToSongSelect();
		web.Online();
		TestGame.RunUntil(() => UNETClient.instance.client != null, 60 * Second, "a connection to the multiplayer server");
		NetworkClient.SimulateConnect();
		Assert.True(GlobalVars.onServer);
		TestGame.RunUntil(() => !GlobalVars.loadingScreenShowing, 10 * Second, "the loading screen to go");
	}

	/// <summary>
	/// Chooses the song; the server makes its room (created at creatorVenue) with this machine's player (connection 1)
	/// and the others and shows them in the lobby; the player chooses the difficulty.
	/// </summary>
	void ToLobby(int creatorVenue, params UNETGame.PlayerInfo[] others)
	{
		Tap(9);
		TestGame.RunUntil(() => GlobalVars.playerstate == state.difficultyselect && SongSelect.instance.selectedDifficulty && SongSelect.instance.selectedDifficulty.GetComponent<DifficultyItem>(), 10 * Second, "difficulty select");

		SpawnRoom(10, GameID, Song, creatorVenue, new[] { Player("me", 1, Venue) }.Concat(others).ToArray());
		Assert.Same(game, GlobalVars.netGameCom);
		foreach (UNETPlayer player in UNETClient.instance.playersByName.Values)
			CallRpc(player, "kRpcRpcUpdateOtherMultiplayerItem", null);

		Tap(9);
		TestGame.RunUntil(() => GlobalVars.playerstate == state.netlobby && !SongSelect.instance.controlLock, 10 * Second, "the lobby");
	}

	/// <summary>
	/// The server's room gameID for song (created at creatorVenue) with these players, spawned here as the engine does:
	/// the room with its state, then its players with theirs; connection 1 is this machine's player. server and game are
	/// this room's, serverPlayer is the server's copy of this machine's player.
	/// </summary>
	void SpawnRoom(uint netId, string gameID, string song, int creatorVenue, params UNETGame.PlayerInfo[] players)
	{
		server = EngineHost.CreatePrefab("server's room", typeof(UNETGame)).GetComponent<UNETGame>();
		server.NetworkserverGameID = gameID;
		server.NetworkclientGameID = song + "***" + gameID;
		server.NetworksongName = song;
		server.NetworkgatherTimeRemaining = 20;
		server.NetworkcreatorVenueID = creatorVenue;
		foreach (UNETGame.PlayerInfo player in players)
		{
			server.connectedPlayers.Add(player);
			server.connectedVenues.Add(player.venueID);
		}
		game = Spawn<UNETGame>(gameID, netId, false);
		SendState(server, game);
		game.OnStartClient();

		foreach (UNETGame.PlayerInfo info in players)
		{
			UNETPlayer copy = EngineHost.CreatePrefab("server's player", typeof(UNETPlayer)).GetComponent<UNETPlayer>();
			copy.connectionID = info.connectionID;
			copy.playerGOName = info.goName;
			copy.playerJoinID = info.connectionID;
			copy.currentGameName = gameID;
			copy.venueID = info.venueID;
			copy.displayPlayerName = info.goName.ToUpper();
			copy.uniquePlayerName = NetworkingHelperMethods.GenerateNetName(copy.displayPlayerName, info.connectionID);
			UNETPlayer player = Spawn<UNETPlayer>(info.goName, ++netId, info.connectionID == 1);
			SendState(copy, player);
			player.OnStartClient();
			if (player.isLocalPlayer)
			{
				serverPlayer = copy;
				player.OnStartLocalPlayer();
			}
		}
	}

	/// <summary>The state of the server's object as the engine sends it with a spawn (all its synced fields, written by
	/// the game's own OnSerialize), read by the object spawned here.</summary>
	static void SendState(NetworkBehaviour serverCopy, NetworkBehaviour spawned)
	{
		NetworkWriter initial = new NetworkWriter();
		serverCopy.OnSerialize(initial, true);
		spawned.OnDeserialize(new NetworkReader(initial), true);
	}

	/// <summary>The server sends the changes of its object (the synced fields of dirtyBits) to the object spawned here.</summary>
	static void UpdateVars(NetworkBehaviour serverCopy, NetworkBehaviour spawned, uint dirtyBits)
	{
		serverCopy.SetDirtyBit(dirtyBits);
		NetworkWriter w = new NetworkWriter();
		w.Write(spawned.netId);
		serverCopy.OnSerialize(w, false);
		serverCopy.ClearAllDirtyBits();
		Assert.True(NetworkClient.SimulateMessage(MsgType.UpdateVars, w.ToArray()));
	}

	/// <summary>
	/// The server's part as this machine's player reports its score: it takes the player's next score command into the
	/// player's synced stats and, once the game has sent the stat it makes of them, sends the room's list of stats: that
	/// one first, then the other players' with these scores and their names as the game makes them.
	/// </summary>
	void SendStats(params float[] otherScores)
	{
		UNETPlayer me = GlobalVars.netPlayerCom;
		NetworkClient.sent.Clear();
		TestGame.RunUntil(() => Command(me, "kCmdCmdReceiveScores") != null, Second, "the player's score");
		NetworkReader scores = Command(me, "kCmdCmdReceiveScores");
		serverPlayer.currentStats = new UNETPlayer.GameStats { notesHit = (ushort)scores.ReadPackedUInt32(), notesTotal = (ushort)scores.ReadPackedUInt32(), holdsHit = (ushort)scores.ReadPackedUInt32(), holdsTotal = (ushort)scores.ReadPackedUInt32(), score = scores.ReadSingle() };
		UpdateVars(serverPlayer, me, 1u << 22); // the bit of currentStats
		NetworkClient.sent.Clear();
		TestGame.RunUntil(() => Command(me, "kCmdCmdSetNetStat") != null, Second, "the player's stat");

		for (int i = 0; i < server.connectedPlayers.Count; i++)
		{
			UNETGame.PlayerInfo player = server.connectedPlayers[i];
			player.stat = i == 0 ? Command(me, "kCmdCmdSetNetStat").ReadString() : NetworkingHelperMethods.GenerateNetStat(otherScores[i - 1], 100, 10, UNETClient.instance.playersByName[player.goName].uniquePlayerName);
			server.connectedPlayers[i] = player;
		}
		UpdateVars(server, game, 256); // the list's bit
	}

	/// <summary>The names on the lobby's player items, in alphabetical order.</summary>
	static string[] LobbyPlayers()
	{
		return UnityEngine.Object.FindObjectsOfType<MultiplayerItem>().Select(item => item.playerNameDisplay).OrderBy(n => n).ToArray();
	}

	/// <summary>A text as it reads without its rich-text tags.</summary>
	static string Shown(string text)
	{
		return System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", "");
	}

	static UNETGame.PlayerInfo Player(string name, int connectionID, int venueID)
	{
		return new UNETGame.PlayerInfo { goName = name, connectionID = connectionID, venueID = venueID, stat = string.Empty };
	}

	/// <summary>A networked object as the engine spawns it on this client, with its NetworkIdentity.</summary>
	static T Spawn<T>(string name, uint netId, bool localPlayer) where T : NetworkBehaviour
	{
		GameObject go = EngineHost.CreateObject(name, typeof(NetworkIdentity), typeof(T));
		NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
		identity.netId = new NetworkInstanceId(netId);
		identity.isClient = true;
		identity.isLocalPlayer = localPlayer;
		identity.hasAuthority = localPlayer;
		identity.connectionToServer = UNETClient.instance.client.connection;
		return go.GetComponent<T>();
	}

	/// <summary>The server calls rpc (by its hash field) on behaviour's object: the call goes to this client as a message.</summary>
	static void CallRpc(NetworkBehaviour behaviour, string rpc, Action<NetworkWriter> arguments)
	{
		NetworkWriter w = Call(behaviour, rpc);
		if (arguments != null)
			arguments(w);
		Assert.True(NetworkClient.SimulateMessage(MsgType.Rpc, w.ToArray()));
	}

	/// <summary>The arguments of the last call of command (by its hash field) that the game sent for behaviour's object,
	/// to be read in the order of the command's parameters; null if it sent none.</summary>
	static NetworkReader Command(NetworkBehaviour behaviour, string command)
	{
		byte[] call = Call(behaviour, command).ToArray();
		NetworkClient.SentMessage sent = NetworkClient.sent.LastOrDefault(m => m.msgType == MsgType.Command && m.bytes.AsSpan().StartsWith(call));
		return sent == null ? null : new NetworkReader(sent.bytes[call.Length..]);
	}

	/// <summary>How a remote call starts: the hash of the call (its hash field on behaviour's class), then the object's netId.</summary>
	static NetworkWriter Call(NetworkBehaviour behaviour, string hashField)
	{
		NetworkWriter w = new NetworkWriter();
		w.WritePackedUInt32((uint)(int)behaviour.GetType().GetField(hashField, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
		w.Write(behaviour.netId);
		return w;
	}

	/// <summary>The last message of this type that the game sent, read back with its own Deserialize.</summary>
	static T Read<T>(short msgType) where T : MessageBase, new()
	{
		return new NetworkReader(NetworkClient.sent.Last(m => m.msgType == msgType).bytes).ReadMessage<T>();
	}

	// ---- the player's part ----

	/// <summary>A tap on a touch button (9: enter).</summary>
	static void Tap(int button)
	{
		InputTouch touch = UnityEngine.Object.FindObjectOfType<InputTouch>();
		touch.TapButtonDown(button);
		touch.TapButtonUp(button);
		EngineHost.RunFrames(2);
	}

	/// <summary>The back key.</summary>
	static void Back()
	{
		TestGame.Tap(KeyCode.Escape);
	}
}

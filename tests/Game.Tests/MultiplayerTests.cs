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
/// Multiplayer (issue 27). The multiplayer server is played here: the test completes the connection, reads what the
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

		// The lobby: the room in the list of games, the other players among the lobby's players.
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

		// The players' scores as the server sends them (the list again each time): the game shows them highest first.
		SendStats(300, 100, 500);
		EngineHost.RunFrames(Second / 2);
		Assert.Equal(2, GameplayGUI.playerRank);
		Assert.Equal(string.Format(Lang.Str("game_multiplayers"), 3), Scenes.gameplayGUI.multiLobbyTitle.text);
		Assert.Equal(new[] { "THIRD", "ME", "RIVAL" }, Scenes.gameplayGUI.multiLobbyPlayers.Take(3).Select(text => Shown(text.text)));
		SendStats(600, 100, 500);
		EngineHost.RunFrames(Second / 2);
		Assert.Equal(1, GameplayGUI.playerRank);
		Assert.Equal(string.Format(Lang.Str("game_multiplayers"), 3), Scenes.gameplayGUI.multiLobbyTitle.text);
		Assert.Equal(new[] { "ME", "THIRD", "RIVAL" }, Scenes.gameplayGUI.multiLobbyPlayers.Take(3).Select(text => Shown(text.text)));

		// The song ends; the results wait for the server's final scores, then show them and count the win.
		TestGame.RunUntil(() => Scenes.evaluationGUI.multiListLabels.text.Contains("#01."), 30 * Second, "the results");
		EngineHost.RunFrames(2 * Second);
		Assert.Equal(0, Communications.lastMultiWin);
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
			player.RpcUpdateOtherMultiplayerItem();

		Tap(9);
		TestGame.RunUntil(() => GlobalVars.playerstate == state.netlobby && !SongSelect.instance.controlLock, 10 * Second, "the lobby");
	}

	/// <summary>
	/// The server's room gameID for song (created at creatorVenue) with these players, spawned here as the engine does:
	/// the room with its state, then its players; connection 1 is this machine's player. server and game are this room's.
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
		NetworkWriter initial = new NetworkWriter();
		server.OnSerialize(initial, true);
		game.OnDeserialize(new NetworkReader(initial), true);
		game.OnStartClient();

		foreach (UNETGame.PlayerInfo info in players)
		{
			UNETPlayer player = Spawn<UNETPlayer>(info.goName, ++netId, info.connectionID == 1);
			player.connectionID = info.connectionID;
			player.playerGOName = info.goName;
			player.playerJoinID = info.connectionID;
			player.currentGameName = gameID;
			player.venueID = info.venueID;
			player.displayPlayerName = info.goName.ToUpper();
			player.uniquePlayerName = NetworkingHelperMethods.GenerateNetName(player.displayPlayerName, info.connectionID);
			player.OnStartClient();
			if (player.isLocalPlayer)
				player.OnStartLocalPlayer();
		}
	}

	/// <summary>The server's new scores of the room's players, in the order of its list, with their names as the game makes them.</summary>
	void SendStats(params float[] scores)
	{
		for (int i = 0; i < scores.Length; i++)
		{
			UNETGame.PlayerInfo player = server.connectedPlayers[i];
			player.stat = NetworkingHelperMethods.GenerateNetStat(scores[i], 100, 10, UNETClient.instance.playersByName[player.goName].uniquePlayerName);
			server.connectedPlayers[i] = player;
		}
		server.SetDirtyBit(256); // the list's bit
		NetworkWriter w = new NetworkWriter();
		w.Write(game.netId);
		server.OnSerialize(w, false);
		server.ClearAllDirtyBits();
		Assert.True(NetworkClient.SimulateMessage(MsgType.UpdateVars, w.ToArray()));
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
		NetworkWriter w = new NetworkWriter();
		w.WritePackedUInt32((uint)(int)behaviour.GetType().GetField(rpc, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
		w.Write(behaviour.netId);
		if (arguments != null)
			arguments(w);
		Assert.True(NetworkClient.SimulateMessage(MsgType.Rpc, w.ToArray()));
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

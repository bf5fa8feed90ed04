using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Linq;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class UNETClient : NetworkManager {

	public static UNETClient instance;

	//get ping time on connect for use in timing
	public static float firstPingOffset;

	//connection issues
	[SerializeField]
	private double timeBetweenConnectionAttempts = 30;
	private double lastConnectionAttempt;

	//Member Access Issues
	public static bool queuedConnection = false; //Will connect after member leaves game
	//startcoroutine is broken in this script (apparently)
	private bool failedToConnect;
	private bool connectingToServer = false;

	private bool connectedOnce = false; //helps block out first time die unity will throw when it tries to access a connection once before starting it

	//Three calls in the NetworkManager's Connection Handling that are very expensive. Also, comical amounts of garbage generated
	private YieldInstruction connectionWait = new WaitForSeconds(30f);
	private YieldInstruction reconnectWait = new WaitForSeconds(3f);

	public Dictionary<string, UNETGame> gamesByGameID = new Dictionary<string, UNETGame>();
	public Dictionary<string, UNETPlayer> playersByName = new Dictionary<string, UNETPlayer>();
	public List<string> gameLobbyNamesSortedByNumPlayers = new List<string>();
	public Dictionary<string, int> gameLobbyNamesAndNumPlayers = new Dictionary<string, int>();

	public void Start()
	{
		//Special case UNET singleton/DoNotDestroy for server version
		if (instance == null)
			instance = this;
		else
			Destroy(this.gameObject);

		StartCoroutine(CheckServerConnection());
	}

	//because explicitly named overrides are disallowed in UnityScript/Boo. Blehhhh
	public void InitializeClient()
	{

		// Handlers are registered only when the client is first created; later reconnects reuse
		// the same client and keep them.
		if (client == null)
		{
			StartClient();
			client.RegisterHandler(57, OnRecieveLogin);
			client.RegisterHandler(59, OnServerReportedDisconnection);
		}
	}

	public IEnumerator MakeConnection()
	{
		if (!GlobalVars.online || GlobalVars.onServer)
		{
			queuedConnection = false;
			yield break;
		}
		// The login and register messages carry machineID, so connecting waits until it is set.
		while (!GlobalVars.machineIDSet)
			yield return null;

		queuedConnection = false;
		try
		{
			if (client == null)
				InitializeClient();
			else
				StartClient();
		}
		catch (Exception e)
		{
			Debug.Log(e.ToString());
			connectingToServer = false;
		}
		// Set even when StartClient threw, so a failed attempt still counts against the throttle.
		lastConnectionAttempt = PreciseTime.unscaledTime;
	}

	public IEnumerator CheckServerConnection()
	{
		// The first check runs after two waits, about 60 s after Start.
		yield return connectionWait;
		while (true)
		{
			yield return connectionWait;

			if (GlobalVars.online && !GlobalVars.onServer)
			{
				ConnectToServer();
			}
		}
	}

	public void ReconnectToGameServer()
	{
		try
		{
			Disconnect();
		}
		catch (Exception e)
		{
			Debug.Log(e.ToString());
		}
		GlobalVars.onServer = false;
		QRManager.instance.GenerateQRCode();
		GlobalVars.instance.Logout(true);
		ConnectToServer();
	}

	public void OnRecieveLogin(NetworkMessage netMsg)
	{
		var loginInfo = netMsg.ReadMessage<NFMMessages.SendLoginInfoMessage>();
		StartCoroutine(GlobalVars.instance.Login(loginInfo.loginArgs));
	}

	public void SendPlayerReady(string gameID, int playerConnectionID)
	{
		if (client != null)
		{
			NFMMessages.PlayerReadyMessage msg = new NFMMessages.PlayerReadyMessage();
			msg.gameID = gameID;
			client.Send(53, msg);
		}
	}

	public void OnServerReportedDisconnection(NetworkMessage netMsg)
	{
		OnClientDisconnect(netMsg.conn);
	}

	public override void OnClientConnect(NetworkConnection conn)
	{
		// A null connection skips the base handler but local state is still marked as connected.
		if (conn != null)
			base.OnClientConnect(conn);
		connectedOnce = true;
		GlobalVars.onServer = true;
		connectingToServer = false;
		queuedConnection = false;
		failedToConnect = false;
		QRManager.instance.GenerateQRCode();
		GlobalVars.online = true;

		byte error;
		// RTT comes back in milliseconds and is halved for one-way time: an RTT of 80 gives
		// firstPingOffset = 0.04 s.
		firstPingOffset = UnityBuiltins.parseFloat(NetworkTransport.GetCurrentRtt(client.connection.hostId, client.connection.connectionId, out error)) / 1000f / 2f;

		NFMMessages.RegisterMachineMessage msg = new NFMMessages.RegisterMachineMessage();
		msg.machineID = GlobalVars.machineID;
		client.Send(49, msg);

		AssetBundleManager.instance.UsingOfflineBundles = false;
		//fingerprints aren't automatically checked in SingInDataStore onSuccess for anyhting other than signup (due to udid being nil). Thus, check it here.
		GlobalVars.instance.AutomaticLogin();
		//Since song list from the server contains the list of free songs, freesongs fails check until this point. Thus, perform the check here;
		StartCoroutine(SongInfo.InitializeFreeSongList());

		if (SongSelect.instance != null)
			SongSelect.instance.HandleMultiplayerConnection(GlobalVars.onServer);

		// Cached games and players from any earlier session are dropped on each new connection.
		gamesByGameID.Clear();
		playersByName.Clear();
	}

	public void Disconnect()
	{
		//Unity doesn't like directly disconnecting after connecting. Therefor, OnClientDisconnect is used to send a Disconnect Request.
		OnClientDisconnect(client == null ? null : client.connection);
		// StopClient runs after the local disconnect handling so the disconnect state is set
		// first.
		StopClient();
	}

	//called only when a sucessfull connection is achieved first
	public override void OnClientDisconnect(NetworkConnection conn)
	{
		// Disconnect passes a null connection when no client exists; only local state is reset
		// then.
		if (conn != null)
			base.OnClientDisconnect(conn);
		GlobalVars.onServer = false;
		connectingToServer = false;
		queuedConnection = false;
		gameLobbyNamesSortedByNumPlayers.Clear();
		gameLobbyNamesAndNumPlayers.Clear();
		if (GlobalVars.online)
		{
			//When connection is lost, server starts looking for a new connection almost immediately. Thus, make the client start looking for a connection ASAP too.
			lastConnectionAttempt = 0;
			Communications.instance.ForceCheckIP();
		}

		if (SongSelect.instance != null)
			SongSelect.instance.HandleMultiplayerConnection(GlobalVars.onServer);
	}

	//Only called when the connection fails to connect. Not when it diconnects normally
	public override void OnClientError(NetworkConnection conn, int errorCode)
	{
		base.OnClientError(conn, errorCode);
		GlobalVars.onServer = false;
		connectingToServer = false;
		queuedConnection = false;
		// After a failed connect the client is stopped and another attempt follows after
		// reconnectWait (3 s), still subject to the connection throttle.
		failedToConnect = true;

		GlobalVars.instance.Logout(true);
		StopClient();
		StartCoroutine(DelayedReconnect());
	}

	public IEnumerator DelayedReconnect()
	{
		yield return reconnectWait;
		ConnectToServer();
	}

	public void ConnectToServer()
	{
		if (!GlobalVars.online || GlobalVars.onServer)
			return;

		// A zero lastConnectionAttempt skips the throttle, so the first attempt and any attempt
		// after OnClientDisconnect resets it go out at once. Otherwise attempts are at least
		// timeBetweenConnectionAttempts (30 by default) apart, e.g. a call 12 s after the last one
		// returns.
		if (lastConnectionAttempt > 0 && PreciseTime.unscaledTime - lastConnectionAttempt < timeBetweenConnectionAttempts)
		{
			return;
		}

		// connectingToServer stays true until connect, disconnect or error clears it, so repeated
		// calls start only one MakeConnection.
		if (!connectingToServer)
		{
			connectingToServer = true;
			// During live gameplay the connection is only queued; queuedConnection marks it for
			// later and MakeConnection is not started here.
			if (GlobalVars.playerscreen == screen.gameplay && !GlobalVars.replay)
				queuedConnection = true;
			else
			{
				StartCoroutine(MakeConnection());
			}
		}
	}

	public void JoinOrCreateRoom(string roomName)
	{
		// -1 is sent when timerSelect is 0; otherwise remaining time plus timerDifficulty.
		float timeRemaining = GlobalVars.instance.timerSelect == 0 ? -1 : (float)(GlobalVars.timerRemaining + GlobalVars.timerDifficulty);
		if (client != null)
		{
			NFMMessages.JoinOrCreateRoomMessage msg = new NFMMessages.JoinOrCreateRoomMessage();
			msg.localTimeRemaining = timeRemaining;
			msg.songName = roomName;
			msg.venueID = GlobalVars.venueID;
			client.Send(50, msg);
		}
	}

	public void LeaveRoom()
	{
		if (GlobalVars.onServer && client != null)
		{
			if (GlobalVars.netGameCom != null)
			{
				NFMMessages.LeaveRoomMessage msg = new NFMMessages.LeaveRoomMessage();
				msg.gameID = GlobalVars.netGameCom.serverGameID;
				client.Send(51, msg);
			}
		}
		// Local game and player references are cleared even when no leave message could be sent.
		GlobalVars.netPlayerCom = null;
		GlobalVars.netGameCom = null;
	}

	public void RefreshLoginStatus()
	{
		if (GlobalVars.onServer && client != null)
		{
			NFMMessages.CheckLoginStatusMessage msg = new NFMMessages.CheckLoginStatusMessage();
			msg.machineID = GlobalVars.machineID;
			client.Send(48, msg);
		}
	}

	public bool HasActiveGameLobbies()
	{
		return instance.gameLobbyNamesAndNumPlayers.Count > 0;
	}

	public void UpdateNetLobby(string gamename, string songname, int playercount)
	{

		// Lobbies for songs not in availableSongs are ignored. A count of zero or less removes a
		// known lobby and never adds an unknown one.
		if (GlobalVars.availableSongs.ContainsKey(songname))
			if (gameLobbyNamesAndNumPlayers.ContainsKey(gamename))
				if (playercount <= 0)
					gameLobbyNamesAndNumPlayers.Remove(gamename);
				else
					gameLobbyNamesAndNumPlayers[gamename] = playercount;
			else if (playercount > 0)
				gameLobbyNamesAndNumPlayers.Add(gamename, playercount);


		// The display only refreshes while the scene with build index 2 is active and SongSelect
		// exists, since UpdateGameLobbyInfo dereferences SongSelect.instance.
		if (SceneManager.GetActiveScene().buildIndex == HelperConsts.SELECT_SCENE && SongSelect.instance != null)
		{
			UpdateGameLobbyInfo();
			if (GlobalVars.netGameCom != null && GlobalVars.netGameCom.localPlayers.Count > 1 && !SongSelect.instance.playSong)
				SongSelect.instance.endSampleEarly = true;
		}
	}

	public void UpdateGameLobbyInfo()
	{
		gameLobbyNamesSortedByNumPlayers.Clear();
		foreach (string key in gameLobbyNamesAndNumPlayers.Keys)
		{
			gameLobbyNamesSortedByNumPlayers.Add(key);
		}
		// Sort is ascending by player count, then reversed so the fullest lobby is first. The
		// comparer reads the dictionary, so every listed name must be a key in it.
		gameLobbyNamesSortedByNumPlayers.Sort(SortByNumPlayers);
		gameLobbyNamesSortedByNumPlayers.Reverse();
		SongSelectGUI.instance.UpdateLobbyDisplay();
		SongSelect.instance.updateSongItemMulti = true;
	}

	public int SortByNumPlayers(string o1, string o2)
	{
		return gameLobbyNamesAndNumPlayers[o1].CompareTo(gameLobbyNamesAndNumPlayers[o2]);
	}
}

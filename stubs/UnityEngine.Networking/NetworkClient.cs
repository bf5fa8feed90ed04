// Stand-in for the Unity engine's networking layer (UNET), not the engine itself: NetworkClient.
// No server runs here: Connect never reaches a machine, it leaves the client connecting. The host or a test
// plays the server's part in the same process through these static members:
//   NetworkClient.SimulateConnect(int connectionId = 1)
//       completes the pending Connect of each connecting client (its handler for MsgType.Connect runs:
//       NetworkManager.OnClientConnect); connectionId is what client.connection.connectionId then reads.
//   bool NetworkClient.SimulateMessage(short msgType, MessageBase msg)
//   bool NetworkClient.SimulateMessage(short msgType, byte[] bytes)
//       hands a message to the handler that each connected client registered for msgType, through a
//       NetworkReader over the bytes (msg is first written by its own Serialize); true if a handler took it.
//       With no handler registered, MsgType.Rpc (packed hash, netId, args), MsgType.SyncList (netId, packed hash,
//       op byte, packed index, item) and MsgType.UpdateVars (netId, then OnDeserialize's data) go to the
//       NetworkBehaviour of the NetworkIdentity with that netId, as the engine's client scene would.
//   NetworkClient.SimulateDisconnect()
//       the server drops the clients: a connected one gets MsgType.Disconnect (NetworkManager.OnClientDisconnect),
//       a still connecting one gets MsgType.Error with a timeout (NetworkManager.OnClientError, errorCode 6).
//   NetworkClient.sent
//       what clients sent, in order: a SentMessage(msgType, bytes) per Send, bytes being what the message's
//       Serialize wrote (read back with new NetworkReader(bytes).ReadMessage<T>()), and one per command that a
//       behaviour sent (MsgType.Command: packed hash, netId, args; see NetworkBehaviour). Clear it as needed.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkClient
	{
		public class SentMessage
		{
			public short msgType;
			public byte[] bytes;

			public SentMessage(short msgType, byte[] bytes)
			{
				this.msgType = msgType;
				this.bytes = bytes;
			}
		}

		public static readonly List<SentMessage> sent = new List<SentMessage>();

		static List<NetworkClient> s_Clients = new List<NetworkClient>();

		public static List<NetworkClient> allClients { get { return s_Clients; } }

		public static bool active { get; private set; }

		Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
		bool m_Connecting;

		public NetworkConnection connection { get; private set; }

		public bool isConnected { get; private set; }

		public NetworkClient()
		{
			s_Clients.Add(this);
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
		{
			m_Handlers[msgType] = handler;
		}

		public void Connect()
		{
			connection = new NetworkConnection();
			connection.connectionId = 1;
			isConnected = false;
			m_Connecting = true;
			if (!s_Clients.Contains(this))
				s_Clients.Add(this);
			active = true;
		}

		public bool Send(short msgType, MessageBase msg)
		{
			if (connection == null || !isConnected)
			{
				Debug.LogError("NetworkClient Send when not connected to a server");
				return false;
			}
			return connection.Send(msgType, msg);
		}

		public void Disconnect()
		{
			m_Connecting = false;
			isConnected = false;
			if (connection != null)
			{
				connection.Disconnect();
				connection = null;
			}
		}

		public void Shutdown()
		{
			Disconnect();
			s_Clients.Remove(this);
			if (s_Clients.Count == 0)
				active = false;
		}

		bool Invoke(short msgType, byte[] bytes)
		{
			NetworkMessage netMsg = new NetworkMessage();
			netMsg.msgType = msgType;
			netMsg.conn = connection;
			netMsg.reader = new NetworkReader(bytes);
			NetworkMessageDelegate handler;
			if (m_Handlers.TryGetValue(msgType, out handler))
			{
				handler(netMsg);
				return true;
			}
			if (msgType == MsgType.Rpc || msgType == MsgType.SyncList || msgType == MsgType.UpdateVars)
				return NetworkBehaviour.HandleObjectMessage(msgType, netMsg.reader);
			if (msgType < MsgType.Connect || msgType > MsgType.Error)
				Debug.LogError("Unknown message ID " + msgType + " connId:" + (connection == null ? -1 : connection.connectionId));
			return false;
		}

		public static void SimulateConnect(int connectionId = 1)
		{
			foreach (NetworkClient client in s_Clients.ToArray())
			{
				if (!client.m_Connecting)
					continue;
				client.m_Connecting = false;
				client.isConnected = true;
				client.connection.connectionId = connectionId;
				client.connection.isConnected = true;
				client.Invoke(MsgType.Connect, new byte[0]);
			}
		}

		public static bool SimulateMessage(short msgType, MessageBase msg)
		{
			NetworkWriter writer = new NetworkWriter();
			msg.Serialize(writer);
			return SimulateMessage(msgType, writer.ToArray());
		}

		public static bool SimulateMessage(short msgType, byte[] bytes)
		{
			bool handled = false;
			foreach (NetworkClient client in s_Clients.ToArray())
			{
				if (client.isConnected && client.Invoke(msgType, bytes))
					handled = true;
			}
			return handled;
		}

		public static void SimulateDisconnect()
		{
			foreach (NetworkClient client in s_Clients.ToArray())
			{
				if (client.isConnected)
				{
					client.isConnected = false;
					client.connection.isConnected = false;
					client.Invoke(MsgType.Disconnect, new byte[0]);
				}
				else if (client.m_Connecting)
				{
					client.m_Connecting = false;
					NetworkWriter error = new NetworkWriter();
					error.Write((ushort)6);
					client.Invoke(MsgType.Error, error.ToArray());
				}
			}
		}
	}
}

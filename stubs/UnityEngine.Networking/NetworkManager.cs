// Stand-in for the Unity engine's networking layer (UNET), not the engine itself: NetworkManager (client side).
// StartClient connects a NetworkClient that never reaches a machine; see NetworkClient for how the host or a
// test completes the connection, hands it messages and drops it.
namespace UnityEngine.Networking
{
	public class NetworkManager : MonoBehaviour
	{
		public NetworkClient client;

		protected void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		// A client made earlier is connected again and keeps the handlers registered on it.
		public NetworkClient StartClient()
		{
			if (client == null)
			{
				client = new NetworkClient();
				client.RegisterHandler(MsgType.Connect, OnClientConnectInternal);
				client.RegisterHandler(MsgType.Disconnect, OnClientDisconnectInternal);
				client.RegisterHandler(MsgType.Error, OnClientErrorInternal);
			}
			client.Connect();
			return client;
		}

		public void StopClient()
		{
			if (client != null)
			{
				client.Shutdown();
				client = null;
			}
		}

		void OnClientConnectInternal(NetworkMessage netMsg)
		{
			OnClientConnect(netMsg.conn);
		}

		void OnClientDisconnectInternal(NetworkMessage netMsg)
		{
			OnClientDisconnect(netMsg.conn);
		}

		void OnClientErrorInternal(NetworkMessage netMsg)
		{
			OnClientError(netMsg.conn, netMsg.reader.ReadUInt16());
		}

		public virtual void OnClientConnect(NetworkConnection conn)
		{
		}

		public virtual void OnClientDisconnect(NetworkConnection conn)
		{
			StopClient();
		}

		public virtual void OnClientError(NetworkConnection conn, int errorCode)
		{
		}
	}
}

// Stand-in for the Unity engine's networking layer (UNET), not the engine itself: NetworkConnection.
// What is sent over a connection is kept in NetworkClient.sent (no server runs here).
namespace UnityEngine.Networking
{
	public class NetworkConnection
	{
		public int hostId;
		public int connectionId;
		public bool isConnected;

		public virtual bool Send(short msgType, MessageBase msg)
		{
			if (!isConnected)
				return false;
			NetworkWriter writer = new NetworkWriter();
			msg.Serialize(writer);
			NetworkClient.sent.Add(new NetworkClient.SentMessage(msgType, writer.ToArray()));
			return true;
		}

		public virtual void Disconnect()
		{
			isConnected = false;
		}
	}
}

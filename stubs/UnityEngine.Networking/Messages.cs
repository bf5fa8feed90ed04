// Stand-in for the Unity engine's networking layer (UNET), not the engine itself: MessageBase, NetworkMessage, MsgType.
namespace UnityEngine.Networking
{
	public abstract class MessageBase
	{
		public virtual void Deserialize(NetworkReader reader) { }

		public virtual void Serialize(NetworkWriter writer) { }
	}

	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

	public class NetworkMessage
	{
		public short msgType;
		public NetworkConnection conn;
		public NetworkReader reader;

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
		{
			return reader.ReadMessage<TMsg>();
		}
	}

	// The engine's own message ids; the game's start above the engine's highest (47).
	public class MsgType
	{
		public const short Rpc = 2;
		public const short Command = 5;
		public const short UpdateVars = 8;
		public const short SyncList = 9;
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short Error = 34;
	}
}

// Stand-in for the Unity engine's networking layer (UNET), not the engine itself: NetworkTransport, NetworkServer,
// NetworkCRC. No transport runs here and this process is never the server.
namespace UnityEngine.Networking
{
	public class NetworkTransport
	{
		// Round-trip time in milliseconds: nothing travels, so none passes.
		public static int GetCurrentRtt(int hostId, int connectionId, out byte error)
		{
			error = 0;
			return 0;
		}
	}

	public class NetworkServer
	{
		public static bool active { get { return false; } }
	}

	public class NetworkCRC
	{
		// The behaviours' checksums are compared with a server's on connecting; with none here nothing is kept.
		public static void RegisterBehaviour(string name, int channel)
		{
		}
	}
}

// Stand-in for the Unity engine's networking layer (UNET), not the engine itself: NetworkIdentity, NetworkInstanceId.
// No client scene spawns objects here: the host or a test that plays the server sets an identity's state.
namespace UnityEngine.Networking
{
	public class NetworkIdentity : MonoBehaviour
	{
		public NetworkInstanceId netId { get; set; }
		public bool isClient { get; set; }
		public bool isLocalPlayer { get; set; }
		public bool hasAuthority { get; set; }
		public NetworkConnection connectionToServer { get; set; }
	}

	[System.Serializable]
	public struct NetworkInstanceId
	{
		public static NetworkInstanceId Zero = new NetworkInstanceId(0);

		readonly uint m_Value;

		public NetworkInstanceId(uint value) { m_Value = value; }

		public uint Value { get { return m_Value; } }

		public override int GetHashCode() { return (int)m_Value; }

		public override bool Equals(object obj) { return obj is NetworkInstanceId && this == (NetworkInstanceId)obj; }

		public static bool operator ==(NetworkInstanceId c1, NetworkInstanceId c2) { return c1.m_Value == c2.m_Value; }

		public static bool operator !=(NetworkInstanceId c1, NetworkInstanceId c2) { return c1.m_Value != c2.m_Value; }

		public override string ToString() { return m_Value.ToString(); }
	}
}

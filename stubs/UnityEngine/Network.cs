// Stand-in for the Unity engine (not the engine itself): the legacy Network.player and NetworkPlayer (this machine's address).
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UnityEngine
{
	public struct NetworkPlayer
	{
		// The first IPv4 address of a working network interface other than loopback, or 127.0.0.1.
		public string ipAddress
		{
			get
			{
				foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
					foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
						if (address.Address.AddressFamily == AddressFamily.InterNetwork) return address.Address.ToString();
				}
				return "127.0.0.1";
			}
		}
	}

	public class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}
}

// Stand-in for the Tapjoy ad SDK (TapjoyUnity): it connects, so the game's connect handler runs, but it never has an offer to show.
using System;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public static event Action OnConnectSuccess;

		public static bool IsConnected { get; private set; }

		public static void Connect()
		{
			IsConnected = true;
			if (OnConnectSuccess != null)
			{
				OnConnectSuccess();
			}
		}

		public static void SetUserID(string userID)
		{
		}
	}

	public class TJPlacement
	{
		// Raised when shown content is closed; no content is ever shown here.
		public static event Action<TJPlacement> OnContentDismiss;

		public static TJPlacement CreatePlacement(string placementName)
		{
			return new TJPlacement();
		}

		// The request finds no content, so the placement stays without any.
		public void RequestContent()
		{
		}

		public bool IsContentReady()
		{
			return false;
		}

		public bool IsContentAvailable()
		{
			return false;
		}

		public void ShowContent()
		{
		}
	}
}

// Stand-in for the AppLovin ad SDK (its global AppLovin class): it starts, but it never has a video ad, so every load reports failure to the listener.
using UnityEngine;

public static class AppLovin
{
	private static string listenerName;

	public static void SetSdkKey(string sdkKey)
	{
	}

	public static void InitializeSdk()
	{
	}

	// Events go to the named GameObject's onAppLovinEventReceived(string), as the SDK sends them.
	public static void SetUnityAdListener(string gameObjectName)
	{
		listenerName = gameObjectName;
	}

	public static void SetRewardedVideoUsername(string username)
	{
	}

	public static void LoadRewardedInterstitial()
	{
		GameObject listener = listenerName == null ? null : GameObject.Find(listenerName);
		if (listener != null)
		{
			listener.SendMessage("onAppLovinEventReceived", "LOADREWARDEDFAILED", SendMessageOptions.DontRequireReceiver);
		}
	}

	public static bool IsIncentInterstitialReady()
	{
		return false;
	}

	public static void ShowRewardedInterstitial()
	{
	}
}

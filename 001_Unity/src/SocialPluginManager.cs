using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// The game's calls to the Facebook SDK: sign-in, sign-out, the current token and app events.
/// </summary>
public static class SocialPluginManager {

	public static bool FBIsLoggedIn() {
		return FB.IsInitialized && FB.IsLoggedIn;
	}

	public static void FBLogout() {
		if (FB.IsInitialized)
			FB.LogOut();
	}

	public static AccessToken FBGetCurrentAccessToken() {
		return AccessToken.CurrentAccessToken;
	}

	/// <summary>
	/// Starts the SDK if it has not started yet, then asks for the profile and email address (the
	/// email permission is what registration needs).
	/// </summary>
	public static IEnumerator LogInWithReadPermissions(FacebookDelegate<ILoginResult> callback) {
		if (!FB.IsInitialized) {
			FB.Init();
			while (!FB.IsInitialized)
				yield return null;
		}
		FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email" }, callback);
	}

	/// <summary>
	/// Logs a store purchase paid with in-game credits as the SDK's "spent credits" app event.
	/// </summary>
	public static void LogProductPurchase(string productName, int cost) {
		if (!FB.IsInitialized)
			return;
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["fb_content_id"] = productName;
		FB.LogAppEvent("fb_mobile_spent_credits", cost, parameters);
	}
}

using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The credits a game is paid with. Arcade credits are bought with coins on the machine
/// (GlobalVars counts the coins and adds the credits here). A logged-in player also has the gold
/// and silver credits of his account, which the game's server keeps: each change is asked of the
/// server, and the balance it answers with is kept here. Offline such a request fails and the
/// balance stays as it was.
/// </summary>
public static class InGameCredits {

	public enum PaymentType {
		Free,
		Income,     // arcade credits, bought with coins
		Account     // the logged-in player's gold or silver credits
	}

	public static int ArcadeCredits;
	public static int CreditDefault = 1;
	public static int PremiumCreditDefault = 2;
	public static int GoldCredits;
	public static int SilverCredits;
	public static int CurrentPlayerID;
	/// <summary>
	/// Set when a game could not be paid for; gameplay then exits.
	/// </summary>
	public static bool CreditCheckFailed;
	public static PaymentType lastPaidType;

	private static int lastPaidCredits;
	private static bool lastPaidGold;
	private static bool lastRequestSucceeded;

	[Serializable]
	private class CreditRequest {
		public string type;
		public string user;
		public string token;
		public int amount;
		public bool requiresGold;
		public int gold;
		public int silver;
		public string song;
		public string receipt;
	}

	[Serializable]
	private class CreditResult {
		public bool success;
		public string user;
		public int gold;
		public int silver;
		public string error;
	}

	private static int AccountCredits(bool requiresGold) {
		return requiresGold ? GoldCredits : GoldCredits + SilverCredits;
	}

	/// <summary>
	/// Arcade credits pay first; a logged-in player can pay the rest of the way with his account:
	/// gold only when the song requires gold, gold or silver otherwise.
	/// </summary>
	public static bool HasEnoughCredits(int credits, bool requiresGold, bool playerLogin) {
		return GetCreditsNeeded(credits, requiresGold, playerLogin) == 0;
	}

	/// <summary>
	/// How many credits are still missing to pay credits, 0 when enough are there.
	/// </summary>
	public static int GetCreditsNeeded(int credits, bool requiresGold, bool playerLogin) {
		int needed = Mathf.Max(0, credits - ArcadeCredits);
		if (playerLogin)
			needed = Mathf.Min(needed, Mathf.Max(0, credits - AccountCredits(requiresGold)));
		return needed;
	}

	public static bool HasDefaultCredits() {
		return HasEnoughCredits(CreditDefault, false, HelperMethods.Decrypt(GlobalVars.playerLogin));
	}

	public static bool HasNoCredits() {
		return ArcadeCredits <= 0 && (!HelperMethods.Decrypt(GlobalVars.playerLogin) || AccountCredits(false) <= 0);
	}

	/// <summary>
	/// Each arcade credit brings GlobalVars.gracesPerCredit free cancels.
	/// </summary>
	public static int CalcGracesRemaining() {
		return ArcadeCredits * GlobalVars.gracesPerCredit;
	}

	/// <summary>
	/// Pays for a game (or, with unlockAll, the player's unlock of every song, which only his
	/// account can pay). Free play, autoplay and free songs cost nothing. A game paid with arcade
	/// credits is taken off at once; otherwise the server takes it off the account. When nothing
	/// can pay, CreditCheckFailed is set. Unless noRefund is set, RefundCredits can give the
	/// payment back.
	/// </summary>
	public static IEnumerator DeductCredits(int credits, bool requiresGold, MonoBehaviour host, bool unlockAll, bool noRefund, string songUniqueName) {
		lastPaidType = PaymentType.Free;
		lastPaidCredits = 0;
		if (credits <= 0 || (!unlockAll && (GlobalVars.instance.freePlay || GlobalVars.autoplay)))
			yield break;

		if (!unlockAll && ArcadeCredits >= credits) {
			ArcadeCredits -= credits;
			SaveData.SetInt("temp-credits", ArcadeCredits);
			SaveData.Save();
			lastPaidType = PaymentType.Income;
		} else if (HelperMethods.Decrypt(GlobalVars.playerLogin)) {
			CreditRequest request = NewRequest(unlockAll ? "UNLOCK_ALL" : "DEDUCT");
			request.amount = credits;
			request.requiresGold = requiresGold;
			request.song = songUniqueName;
			yield return host.StartCoroutine(SendRequest(request));
			if (!lastRequestSucceeded) {
				CreditCheckFailed = true;
				yield break;
			}
			lastPaidType = PaymentType.Account;
		} else {
			CreditCheckFailed = true;
			yield break;
		}

		if (!noRefund) {
			lastPaidCredits = credits;
			lastPaidGold = requiresGold;
		}
	}

	/// <summary>
	/// Mirrors a payment the server has already taken: gold only, or silver first and then gold.
	/// </summary>
	public static void DeductCreditsLocal(int credits, bool requiresGold) {
		if (!requiresGold) {
			int fromSilver = Mathf.Min(credits, SilverCredits);
			SilverCredits -= fromSilver;
			credits -= fromSilver;
		}
		GoldCredits = Mathf.Max(0, GoldCredits - credits);
	}

	/// <summary>
	/// Gives back the last game's payment (a game quit within the free-cancel time). Arcade
	/// credits come back only while a grace is left when useGrace is set, and use it up; an
	/// account payment is given back by the server.
	/// </summary>
	public static void RefundCredits(MonoBehaviour host, bool useGrace, string songUniqueName) {
		if (lastPaidCredits <= 0)
			return;
		if (lastPaidType == PaymentType.Income) {
			if (useGrace) {
				if (GlobalVars.gracesRemaining <= 0)
					return;
				GlobalVars.gracesRemaining--;
			}
			ArcadeCredits += lastPaidCredits;
			SaveData.SetInt("temp-credits", ArcadeCredits);
			SaveData.Save();
		} else if (lastPaidType == PaymentType.Account) {
			CreditRequest request = NewRequest("REFUND");
			request.amount = lastPaidCredits;
			request.requiresGold = lastPaidGold;
			request.song = songUniqueName;
			host.StartCoroutine(SendRequest(request));
		}
		lastPaidCredits = 0;
		lastPaidType = PaymentType.Free;
	}

	/// <summary>
	/// Credits a purchase (a store receipt) to the logged-in player's account.
	/// </summary>
	public static IEnumerator AddCredits(MonoBehaviour host, int gold, int silver, string receipt) {
		CreditRequest request = NewRequest("ADD");
		request.gold = gold;
		request.silver = silver;
		request.receipt = receipt;
		yield return host.StartCoroutine(SendRequest(request));
	}

	/// <summary>
	/// Fetches the logged-in player's balance.
	/// </summary>
	public static IEnumerator GetCredits(MonoBehaviour host) {
		if (!HelperMethods.Decrypt(GlobalVars.playerLogin))
			yield break;
		yield return host.StartCoroutine(SendRequest(NewRequest("GET")));
	}

	public static IEnumerator OnMobileLogin(GlobalVars host) {
		yield return host.StartCoroutine(GetCredits(host));
		host.UpdateCounters();
		if (IAPController.instance != null)
			IAPController.instance.UpdateCreditsDisplays();
	}

	public static void OnMobileLogout() {
		GoldCredits = 0;
		SilverCredits = 0;
	}

	/// <summary>
	/// After a redemption round, brings the logged-in player's balance and its displays up to
	/// date.
	/// </summary>
	public static IEnumerator StartAddRedemptionCredits() {
		if (HelperMethods.Decrypt(GlobalVars.playerLogin) && GlobalVars.online)
			yield return GlobalVars.instance.StartCoroutine(OnMobileLogin(GlobalVars.instance));
	}

	private static CreditRequest NewRequest(string type) {
		CreditRequest request = new CreditRequest();
		request.type = type;
		request.user = SaveData.GetString("mobile-login-un");
		request.token = SaveData.GetString("mobile-login-token");
		return request;
	}

	/// <summary>
	/// Sends the request as URL-escaped JSON, like the store's purchase requests, and keeps the
	/// balance of the answer. A reply for another user is dropped.
	/// </summary>
	private static IEnumerator SendRequest(CreditRequest request) {
		lastRequestSucceeded = false;
		string url = HelperMethods.Decrypt(GlobalVars.instance.webPrefixURL) + HelperMethods.Decrypt(GlobalVars.instance.baseURL)
			+ "/access/unsecure/user_credits.php?REQUEST_JSON=" + WWW.EscapeURL(JsonUtility.ToJson(request));
		WWW www = new WWW(url);
		yield return www;
		if (!string.IsNullOrEmpty(www.error)) {
			Debug.Log("InGameCredits | " + request.type + " | WWW error: " + www.error);
		} else {
			CreditResult result = null;
			try {
				result = JsonUtility.FromJson<CreditResult>(WWW.UnEscapeURL(www.text));
			} catch (ArgumentException) {
				Debug.Log("InGameCredits | " + request.type + " | unreadable reply: " + www.text);
			}
			if (result != null && result.user == request.user) {
				if (result.success) {
					GoldCredits = result.gold;
					SilverCredits = result.silver;
				} else {
					Debug.Log("InGameCredits | " + request.type + " | refused: " + result.error);
				}
				lastRequestSucceeded = result.success;
			}
		}
		www.Dispose();
	}
}

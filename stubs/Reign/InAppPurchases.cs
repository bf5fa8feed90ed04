// Stand-in for the Reign plugin's in-app purchases (Reign.InAppPurchaseManager and its types): no store is reached, so it answers unpaid and every purchase fails; product information lists the products and prices that the game gave to Init. For tests only: InAppPurchaseManager.MakeNextPurchaseSucceed(receipt) makes the next Buy succeed with that receipt.
using System;

namespace Reign
{
	public enum InAppPurchaseAPIs
	{
		MicrosoftStore,
		BlackBerryWorld,
		AppleStore,
		GooglePlay
	}

	public enum InAppPurchaseTypes
	{
		Consumable
	}

	public class InAppPurchaseID
	{
		public string ID;

		public decimal Price;

		public string CurrencySymbol;

		public InAppPurchaseTypes Type;

		public InAppPurchaseID(string id, decimal price, string currencySymbol, InAppPurchaseTypes type)
		{
			ID = id;
			Price = price;
			CurrencySymbol = currencySymbol;
			Type = type;
		}
	}

	// The products and store settings of each platform.
	public class InAppPurchaseDesc
	{
		public bool Testing;
		public bool ClearNativeCache;

		public InAppPurchaseID[] Editor_InAppIDs;

		public InAppPurchaseAPIs WinRT_InAppPurchaseAPI;
		public InAppPurchaseID[] WinRT_MicrosoftStore_InAppIDs;

		public InAppPurchaseAPIs WP8_InAppPurchaseAPI;
		public InAppPurchaseID[] WP8_MicrosoftStore_InAppIDs;

		public InAppPurchaseAPIs BB10_InAppPurchaseAPI;
		public InAppPurchaseID[] BB10_BlackBerryWorld_InAppIDs;

		public InAppPurchaseAPIs iOS_InAppPurchaseAPI;
		public InAppPurchaseID[] iOS_AppleStore_InAppIDs;
		public string iOS_AppleStore_SharedSecretKey;

		public InAppPurchaseAPIs Android_InAppPurchaseAPI;
		public InAppPurchaseID[] Android_GooglePlay_InAppIDs;
		public string Android_GooglePlay_Base64Key;
		public InAppPurchaseID[] Android_Amazon_InAppIDs;
		public InAppPurchaseID[] Android_Samsung_InAppIDs;
		public string Android_Samsung_ItemGroupID;
	}

	public class InAppPurchaseInfo
	{
		public string ID;

		public string FormattedPrice;
	}

	public delegate void InAppPurchaseCreatedCallbackMethod(bool succeeded);

	public delegate void InAppPurchaseBuyCallbackMethod(string inAppID, string receipt, bool succeeded);

	public delegate void InAppPurchaseRestoreCallbackMethod(string inAppID, bool succeeded);

	public delegate void InAppPurchaseGetProductInfoCallbackMethod(InAppPurchaseInfo[] priceInfos, bool succeeded);

	public static class InAppPurchaseManager
	{
		public static InAppPurchaseAPI MainInAppAPI { get; private set; }

		internal static string nextPurchaseReceipt;

		public static void Init(InAppPurchaseDesc desc, InAppPurchaseCreatedCallbackMethod createdCallback)
		{
			MainInAppAPI = new InAppPurchaseAPI(desc.Editor_InAppIDs ?? new InAppPurchaseID[0]);
			if (createdCallback != null)
			{
				createdCallback(true);
			}
		}

		// For tests only: the next Buy succeeds with this receipt, once.
		public static void MakeNextPurchaseSucceed(string receipt)
		{
			nextPurchaseReceipt = receipt;
		}
	}

	public class InAppPurchaseAPI
	{
		private InAppPurchaseID[] inAppIDs;

		internal InAppPurchaseAPI(InAppPurchaseID[] inAppIDs)
		{
			this.inAppIDs = inAppIDs;
		}

		// Unpaid: the purchase fails with no receipt, unless a test has set up the next one.
		public void Buy(string inAppID, InAppPurchaseBuyCallbackMethod purchasedCallback)
		{
			string receipt = InAppPurchaseManager.nextPurchaseReceipt;
			InAppPurchaseManager.nextPurchaseReceipt = null;
			purchasedCallback(inAppID, receipt, receipt != null);
		}

		// Nothing was ever bought, so each product reports that nothing was restored.
		public void Restore(InAppPurchaseRestoreCallbackMethod restoredCallback)
		{
			foreach (InAppPurchaseID id in inAppIDs)
			{
				restoredCallback(id.ID, false);
			}
		}

		// Each product of the list given to Init, at the price and currency it was given there.
		public void GetProductInfo(InAppPurchaseGetProductInfoCallbackMethod productInfoCallback)
		{
			InAppPurchaseInfo[] infos = Array.ConvertAll(inAppIDs, id => new InAppPurchaseInfo { ID = id.ID, FormattedPrice = id.CurrencySymbol + id.Price });
			productInfoCallback(infos, true);
		}

		// No purchase was ever left unfinished, so there is nothing to award.
		public void AwardInterruptedPurchases(InAppPurchaseRestoreCallbackMethod awardedCallback)
		{
		}

		// The position of the product in the list given to Init, or -1.
		public int GetAppIndexForAppID(string inAppID)
		{
			return Array.FindIndex(inAppIDs, id => id.ID == inAppID);
		}
	}
}

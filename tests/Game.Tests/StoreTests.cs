using System;
using System.Collections.Generic;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The store: coin packs through the store stand-in, songs and song packs bought with gold from
/// the store backend, played by TestServer with the credits server.</summary>
public class StoreTests
{
	/// <summary>The backend's products: the song shown at song select (id 10) and its unlock (11, owned), another
	/// song (12, owned), a third (13), and a pack of 12 and 13 (20) on a half-price sale.</summary>
	class Backend
	{
		public int gold;
		public readonly List<Dictionary<string, object>> products = new List<Dictionary<string, object>>();
		/// <summary>
		/// Only these two ids have a price: 10 costs (300 - 100 owned unlock) x 80% = 160, and 20
		/// costs 150 for the unowned song 13 x 50% = 75. Any other id is refused as notenoughgold.
		/// </summary>
		public readonly Dictionary<int, int> prices = new Dictionary<int, int> { { 10, 160 }, { 20, 75 } };

		public Backend(TestServer server, string song)
		{
			// The sale ends a day after the test starts, so it is still running when the pack is
			// shown.
			string sale = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
			// This sale ended long ago, so only the 80% discount applies.
			Add(new[] { 10 }, "SONG", song, 300, 80, 100, "2000-01-01 00:00:00", false);
			Add(new[] { 11 }, "SONG_UNLOCK", song, 100, 100, 100, "2000-01-01 00:00:00", true);
			Add(new[] { 12 }, "SONG", "other", 200, 100, 100, "2000-01-01 00:00:00", true);
			Add(new[] { 13 }, "SONG", "third", 150, 100, 100, "2000-01-01 00:00:00", false);
			Add(new[] { 20, 12, 13 }, "SONG_PACK", "pack", 0, 100, 50, sale, false);
			// Only the logged-in user gets the product list; any other user gets null, which is a
			// 404.
			server.On("pull_user_products.php", q => Request(q).GetProperty("user").GetString() == PhoneGame.User
				? JsonSerializer.Serialize(new Dictionary<string, object> { { "products", products }, { "user", PhoneGame.User } }) : null);
			server.On("user_buy_products.php", q => Buy(Request(q)));
			// The credits server (InGameCredits): a store receipt adds the gold it was bought with.
			server.On("user_credits.php", q =>
			{
				JsonElement r = Request(q);
				// Only an ADD carrying a store receipt changes gold. Every request, including the
				// login's balance fetch, is answered with the current gold.
				if (r.GetProperty("type").GetString() == "ADD" && r.GetProperty("receipt").GetString().StartsWith("receipt-"))
					gold += r.GetProperty("gold").GetInt32();
				return "{\"success\":true,\"user\":\"" + PhoneGame.User + "\",\"gold\":" + gold + ",\"silver\":0}";
			});
		}

		void Add(int[] ids, string type, string name, int cost, float discount, float limitedDiscount, string saleEnd, bool owned)
		{
			products.Add(new Dictionary<string, object> { { "ids", ids }, { "type", type }, { "name", name }, { "banner", name + ".png" }, { "cost", cost },
				{ "discount", discount }, { "limitedDiscount", limitedDiscount }, { "saleEnd", saleEnd }, { "owned", owned } });
		}

		static JsonElement Request(System.Collections.Specialized.NameValueCollection q)
		{
			return JsonDocument.Parse(q["REQUEST_JSON"]).RootElement;
		}

		// Paid when the player's gold covers the price; a pack also gives its songs.
		string Buy(JsonElement r)
		{
			int id = r.GetProperty("product").GetInt32();
			// The price comes from prices, not from the product's cost, and a refused purchase
			// leaves gold as it was.
			bool paid = prices.ContainsKey(id) && gold >= prices[id];
			if (paid)
			{
				gold -= prices[id];
				// Every product whose ids list the bought id is marked owned.
				foreach (Dictionary<string, object> p in products)
					if (Array.IndexOf((int[])p["ids"], id) >= 0)
						p["owned"] = true;
			}
			// A refusal reports paid 0 and the error notenoughgold, whether the gold is short or
			// the id has no price.
			return JsonSerializer.Serialize(new Dictionary<string, object> { { "success", paid }, { "paid", paid ? prices[id] : 0 }, { "product", id },
				{ "user", r.GetProperty("user").GetString() }, { "error", paid ? "" : "notenoughgold" }, { "type", r.GetProperty("type").GetString() } });
		}
	}

	// The player logs in at song select, with gold on his account.
	static Backend StartLoggedIn(TestServer server, int gold = 0)
	{
		PhoneGame.ServeLogin(server);
		PhoneGame.StartToSongSelect(TestGame.NewPersistentFolder());
		// Product 10 is named after the first song at song select, so the song info window shows
		// it.
		Backend backend = new Backend(server, SongSelect.instance.originalSongTransforms[0].GetComponent<SongInfo>().GetUniqueName());
		// This is set before the login, so the login's balance fetch reads it.
		backend.gold = gold;
		PhoneGame.LogIn(PhoneGame.User, PhoneGame.Password);
		Assert.True(IAPController.instance.productsPulled);
		return backend;
	}

	static UIConfirmPopup BuyPopup { get { return Scenes.GetField<UIConfirmPopup>(Scenes.confirmPopups, "buyProductForCost"); } }
	static UIInsufficientPopup InsufficientPopup { get { return Scenes.GetField<UIInsufficientPopup>(Scenes.confirmPopups, "insufficientCredits"); } }

	static UISongInfoDisplay OpenSongInfo()
	{
		Scenes.songInfoButton.onClick.Invoke();
		UISongInfoDisplay info = SongSelectGUI.instance.songInfoWindow;
		Assert.True(info.gameObject.activeSelf);
		return info;
	}

	static UISongPackDisplay OpenPacks()
	{
		SongSelect.instance.ShowSongPackWindow();
		EngineHost.RunFrame();
		Assert.True(GlobalVars.instance.mobileSongPacksWindow.gameObject.activeSelf);
		return GlobalVars.instance.mobileSongPacksWindow.GetComponentInChildren<UISongPackDisplay>();
	}

	// A coin pack: the player buys it in the coin window; the store answers.
	static void BuyCoins(int tier)
	{
		GlobalVars.instance.CoinsButtonHit();
		Assert.True(GlobalVars.instance.mobilePurchaseWindow.gameObject.activeSelf);
		Scenes.purchaseWindow.OnHitBuyCoins(tier);
		// These frames let the purchase and the credits request finish.
		EngineHost.RunFrames(5);
	}

	[Fact]
	public void CoinPurchaseAddsGoldOnlyWhenPaid()
	{
		using (TestServer server = new TestServer())
		{
			StartLoggedIn(server);
			BuyCoins(2);
			Assert.Equal(0, InGameCredits.GoldCredits);
			Assert.DoesNotContain(server.Requests("user_credits.php"), r => r.Contains("\"type\":\"ADD\""));
			Assert.False(IAPController.inDialogue);
			Assert.True(GlobalVars.instance.mobilePurchaseWindow.gameObject.activeSelf);

			Reign.InAppPurchaseManager.MakeNextPurchaseSucceed("receipt-1");
			BuyCoins(2);
			// Tier 2 is the 600-gold pack.
			Assert.Equal(600, InGameCredits.GoldCredits);
			Assert.Equal("600", IAPController.instance.GoldCreditText.text);
			Assert.False(GlobalVars.instance.mobilePurchaseWindow.gameObject.activeSelf);
			Assert.Contains(server.Requests("user_credits.php"), r => r.Contains("\"receipt\":\"receipt-1\""));

			// The purchase was the store's one paid answer: the next is unpaid again.
			BuyCoins(0);
			Assert.Equal(600, InGameCredits.GoldCredits);
		}
	}

	[Fact]
	public void LoginFetchesTheBalanceThatPaysForASong()
	{
		using (TestServer server = new TestServer())
		{
			// 300 covers the song's 160.
			StartLoggedIn(server, 300);
			Assert.Equal(300, InGameCredits.GoldCredits);
			Assert.Equal("300", IAPController.instance.GoldCreditText.text);
			Assert.Equal("300", GlobalVars.instance.mobileGoldCredits.text);
			OpenSongInfo().BuySong();
			BuyPopup.Accept();
			EngineHost.RunFrames(5);
			Assert.False(InsufficientPopup.gameObject.activeSelf);
			Assert.True(IAPController.instance.products[10].owned);
		}
	}

	[Fact]
	public void CoinWindowShowsTheStoresPricesAndTheGoldOfEachPack()
	{
		using (TestServer server = new TestServer())
		{
			StartLoggedIn(server);
			GlobalVars.instance.CoinsButtonHit();
			EngineHost.RunFrame();
			Assert.Equal(new[] { "$1.99", "$4.99", "$9.99", "$19.99", "$49.99", "$99.99" }, Array.ConvertAll(Scenes.purchaseWindow.coinPurchaseTexts, t => t.text));
			Assert.Equal(new[] { "100", "275", "600", "1300", "3500", "7500" }, Array.ConvertAll(Scenes.purchaseWindow.coinTokenTexts, t => t.text));
			// The bonus against the first pack's gold per dollar: 275 for $4.99 is 10% more.
			Assert.False(Scenes.purchaseWindow.coinBonusTexts[0].transform.parent.gameObject.activeSelf);
			// 100 gold for $1.99 is 50.3 a dollar, and 275 for $4.99 is 55.1: about 9.7% more,
			// shown as 10.
			Assert.StartsWith("10<", Scenes.purchaseWindow.coinBonusTexts[1].text);
		}
	}

	[Fact]
	public void ProductListMarksOwnedSongsAndDiscounts()
	{
		using (TestServer server = new TestServer())
		{
			StartLoggedIn(server);
			// The song: 300, less its owned unlock (100), at 80%; the unlock shows as owned.
			UISongInfoDisplay info = OpenSongInfo();
			// 160 = (300 - 100) x 0.8.
			Assert.Equal("160", Scenes.GetField<TextMeshProUGUI>(info, "buyCostField").text);
			Assert.False(Scenes.GetField<Image>(info, "buyCheck").enabled);
			Assert.True(Scenes.GetField<Button>(info, "buyButton").interactable);
			Assert.Equal("100", Scenes.GetField<TextMeshProUGUI>(info, "unlockCostField").text);
			Assert.True(Scenes.GetField<Image>(info, "unlockCheck").enabled);

			// The pack: its songs not yet owned (150), at the sale's 50%, with its owned song checked.
			UISongPackDisplay pack = OpenPacks();
			// 75 = 150 x 0.5. Song 12 is owned, so it is not charged.
			Assert.Equal("75", Scenes.GetField<TextMeshProUGUI>(pack, "coinNumber").text);
			Assert.True(Scenes.GetField<GameObject>(pack, "saleIcon").activeSelf);
			Assert.False(Scenes.GetField<GameObject>(pack, "coinCheck").activeSelf);
			GameObject[] checks = Scenes.GetField<GameObject[]>(pack, "bannerChecks");
			// Banner 0 is the owned song 12 and banner 1 is song 13.
			Assert.True(checks[0].activeSelf);
			Assert.False(checks[1].activeSelf);
			Assert.Equal("third", Scenes.GetField<UIBannerInfo[]>(pack, "bannerDisplays")[1].songName);
			UISongPackWindow.HideWindow();
			Assert.False(GlobalVars.instance.mobileSongPacksWindow.gameObject.activeSelf);
		}
	}

	[Fact]
	public void SongNeedsEnoughGoldAndIsOwnedAfterTheBackendsAnswer()
	{
		using (TestServer server = new TestServer())
		{
			StartLoggedIn(server);
			UISongInfoDisplay info = OpenSongInfo();
			info.BuySong();
			Assert.True(BuyPopup.gameObject.activeSelf);
			Assert.Equal("160 <sprite=18>", BuyPopup.costText.text);
			BuyPopup.Accept();
			// The game checks its own balance (0 < 160) and shows this popup without asking the
			// backend.
			Assert.True(InsufficientPopup.gameObject.activeSelf);
			Assert.Equal("0", InsufficientPopup.creditsText.text);
			Assert.True(Scenes.GetField<Button>(info, "buyButton").interactable);
			Assert.Empty(server.Requests("user_buy_products.php"));

			Reign.InAppPurchaseManager.MakeNextPurchaseSucceed("receipt-2");
			BuyCoins(1);
			Assert.Equal(275, InGameCredits.GoldCredits);
			info.BuySong();
			BuyPopup.Accept();
			EngineHost.RunFrames(5);
			Assert.Single(server.Requests("user_buy_products.php"));
			Assert.True(IAPController.instance.products[10].owned);
			Assert.True(Scenes.GetField<Image>(info, "buyCheck").enabled);
			Assert.False(Scenes.GetField<Button>(info, "buyButton").interactable);
			// 275 - 160 = 115.
			Assert.Equal(115, InGameCredits.GoldCredits);
			Assert.Equal("115", IAPController.instance.GoldCreditText.text);
		}
	}

	[Fact]
	public void RefusedPackStaysBuyableAndAPaidOneGivesItsSongs()
	{
		using (TestServer server = new TestServer())
		{
			Backend backend = StartLoggedIn(server);
			Reign.InAppPurchaseManager.MakeNextPurchaseSucceed("receipt-3");
			BuyCoins(0);
			Assert.Equal(100, InGameCredits.GoldCredits);
			// The backend refuses (the gold was spent elsewhere meanwhile): nothing is owned, the pack can be tried again.
			backend.gold = 50;
			UISongPackDisplay pack = OpenPacks();
			pack.BuyPack();
			BuyPopup.Accept();
			EngineHost.RunFrames(5);
			Assert.Single(server.Requests("user_buy_products.php"));
			Assert.False(IAPController.instance.products[20].GetOwned());
			Assert.False(IAPController.instance.products[13].owned);
			// A refusal leaves the game's balance untouched.
			Assert.Equal(100, InGameCredits.GoldCredits);

			backend.gold = 100;
			pack.BuyPack();
			Assert.True(BuyPopup.gameObject.activeSelf);
			BuyPopup.Accept();
			EngineHost.RunFrames(5);
			Assert.True(IAPController.instance.products[13].owned);
			Assert.True(IAPController.instance.products[20].GetOwned());
			Assert.True(Scenes.GetField<GameObject>(pack, "coinCheck").activeSelf);
			// 100 - 75 = 25.
			Assert.Equal(25, InGameCredits.GoldCredits);
		}
	}
}

/*
 * Handles two kinds of purchase. Real-money coin packs go through the Reign in-app purchase
 * manager, and songs, song unlocks and song packs are bought with in-game credits from a web
 * backend. Start sets up the store once; its creation callback then checks for interrupted
 * purchases and fetches store prices. GetProductInfo pulls the catalog into the products
 * dictionary, keyed by each entry's first id. ProductInfo reads ownership and prices back through
 * the static instance. A credit purchase sends escaped JSON in the query string, then updates
 * owned flags, deducts credits, refreshes the credit labels, sets productsUpdated and invokes the
 * caller's callback.
 */
using UnityEngine;
using System;
using Reign;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using StringBuilderExtensionMethods;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

public class IAPController : MonoBehaviour {

    #region Public Fields
    private const string CURRENCY_SYMBOL = "$";
    private const int NUM_IN_APP_IDS = 6;
    public static int unlockUserCost = 125;
    /// <summary>
    /// Parallel to iapPrices: index i is the denomination passed to BuyCoins and the app index used
    /// by numGoldCreditsPurchase. Start reads both arrays up to NUM_IN_APP_IDS entries, so the
    /// three must agree in length.
    /// </summary>
    public static string[] items = new string[] { "ecoins_tier_0", "ecoins_tier_1", "ecoins_tier_2", "ecoins_tier_3", "ecoins_tier_4", "ecoins_tier_5" };
    public static decimal[] iapPrices = new decimal[] { 1.99m, 4.99m, 9.99m, 19.99m, 49.99m, 99.99m };
    public static IAPController instance;
    /// <summary>
    /// Set true after a successful catalog pull or purchase; this class never sets it back to
    /// false.
    /// </summary>
    public static bool productsUpdated = false;
    /// <summary>
    /// True from BuyCoins until the store reports back through BuyAppCallback, whatever the
    /// outcome.
    /// </summary>
    public static bool inDialogue = false;
    #endregion

    #region Constants

    /// <summary>
    /// Sent through SendMessage, so a component on this GameObject must define a method with
    /// exactly this name.
    /// </summary>
    private const string ENTER_COIN_EFFECT_METHOD_NAME = "PlayEnterCoinEffects";
    #endregion

    #region Private Fields

    /// <summary>
    /// Static, so store initialisation in Start runs once per process even if another controller is
    /// created later. Awake still repoints instance at each new one.
    /// </summary>
    private static bool created;
    [System.Serializable]
    public class PullProductsResult {
        public ProductInfo[] products;
        public string user = string.Empty;

        public PullProductsResult(string user = null, ProductInfo[] products = null) {
            this.user = user;
            this.products = products;
        }

        /// <summary>
        /// Responses are read with unEscape set, so the server text is URL-decoded before
        /// JsonUtility parses it.
        /// </summary>
        public static PullProductsResult CreateFromJSON(string jsonString, bool unEscape = false) {
            return JsonUtility.FromJson<PullProductsResult>((unEscape) ? WWW.UnEscapeURL(jsonString) : jsonString);
        }

        /// <summary>
        /// Called with escape set when the JSON is appended to a request URL as a query parameter
        /// value.
        /// </summary>
        public string ToJSON(bool escape = false) {
            return (escape) ? WWW.EscapeURL(JsonUtility.ToJson(this)) : JsonUtility.ToJson(this);
        }
    }
    [System.Serializable]
    public class PullProductsRequest {
        public string user = string.Empty;
        public string token = string.Empty;

        public PullProductsRequest(string user = null, string token = null) {
            this.user = user;
            this.token = token;
        }

        public static PullProductsRequest CreateFromJSON(string jsonString, bool unEscape = false) {
            return JsonUtility.FromJson<PullProductsRequest>((unEscape) ? WWW.UnEscapeURL(jsonString) : jsonString);
        }

        public string ToJSON(bool escape = false) {
            return (escape) ? WWW.EscapeURL(JsonUtility.ToJson(this)) : JsonUtility.ToJson(this);
        }
    }
    /// <summary>
    /// One catalog entry. ids[0] is its key in products; for a SONG_PACK, ids[1] onward are the
    /// member songs' keys.
    /// </summary>
    [System.Serializable]
    public class ProductInfo {

        /// <summary>
        /// Used both to write saleEnd in the constructor and to parse it in OnSale, so the two
        /// always agree.
        /// </summary>
        public const string DATE_FORMAT = @"yyyy-MM-dd HH:mm:ss";
        public const string SONG = "SONG";
        public const string SONG_UNLOCK = "SONG_UNLOCK";
        public const string SONG_PACK = "SONG_PACK";

        public int[] ids;
        public string type = string.Empty;
        public string name = string.Empty;
        public string banner = string.Empty;
        public int cost;
        /// <summary>
        /// Percentage of the cost actually charged, not an amount off: 100 means full price, 75
        /// means three quarters, and 0 makes GetCost return 0.
        /// </summary>
        public float discount;
        public float limitedDiscount;
        /// <summary>
        /// Kept as a string because JsonUtility does not serialize DateTime.
        /// </summary>
        public string saleEnd;
        public bool owned;

        public ProductInfo(int[] ids = null, int cost = 0, float discount = 0, float limitedDiscount = 0, DateTime saleEnd = default(DateTime), bool owned = false, string type = null, string name = null, string banner = null) {
            this.ids = ids;
            this.cost = cost;
            this.discount = discount;
            this.limitedDiscount = limitedDiscount;
            // A default DateTime formats as year 0001, which OnSale treats as a sale that has
            // already ended.
            this.saleEnd = saleEnd.ToString(DATE_FORMAT);
            this.owned = owned;
            this.type = type;
            this.name = name;
            this.banner = banner;
        }

        public static ProductInfo CreateFromJSON(string jsonString, bool unEscape = false) {
            return JsonUtility.FromJson<ProductInfo>((unEscape) ? WWW.UnEscapeURL(jsonString) : jsonString);
        }

        public string ToJSON(bool escape = false) {
            return (escape) ? WWW.EscapeURL(JsonUtility.ToJson(this)) : JsonUtility.ToJson(this);
        }

        /// <summary>
        /// Starts from cost and adjusts it by type, then scales by limitedDiscount during a sale or
        /// by discount otherwise. The result is truncated by the int cast. Example: a SONG costing
        /// 300 with an owned SONG_UNLOCK of the same name costing 100, and discount 50, gives (300
        /// - 100) * 0.5 = 100. A base of 199 at 50 gives 99.
        /// </summary>
        public int GetCost() {
            int baseCost = cost;
            switch(type){
                case SONG:
                    if(!GetOwned()){
                        // This branch reads IAPController.instance without a null check, so Awake
                        // must already have run.
                        List<int> productKeys = new List<int>(IAPController.instance.products.Keys);
                        for(int i = 0; i < productKeys.Count; i++){
                            if(IAPController.instance.products[productKeys[i]].GetOwned() && IAPController.instance.products[productKeys[i]].type == SONG_UNLOCK && IAPController.instance.products[productKeys[i]].name == name){
                                baseCost -= IAPController.instance.products[productKeys[i]].cost;
                            }
                        }
                    }
                    break;
                case SONG_PACK:
                    // Starts at 1 to skip the pack's own key. Members missing from products add
                    // nothing; only members not yet owned add their cost.
                    for (int i = 1; i < ids.Length; i++) {
                        if (IAPController.instance != null && IAPController.instance.products.ContainsKey(ids[i]) && !IAPController.instance.products[ids[i]].GetOwned()) {
                            baseCost += IAPController.instance.products[ids[i]].cost;
                        }
                    }
                    break;
                case SONG_UNLOCK:
                default:
                    break;
            }
            if(OnSale()){
                baseCost = (int)((float)baseCost * (limitedDiscount / 100f));
            } else {
                baseCost = (int)((float)baseCost * (discount / 100f));
            }
            return baseCost;
        }

        /// <summary>
        /// A SONG_PACK counts as owned when every member found in products has its owned flag set.
        /// Members absent from products are skipped, so a pack with no known members reports true,
        /// and the pack's own flag is ignored. Other types return their own flag.
        /// </summary>
        public bool GetOwned() {
            bool allOwned = false;
            switch(type){
                case SONG_PACK:
                    allOwned = true;
                    for (int i = 1; i < ids.Length; i++) {
                        if (IAPController.instance != null && IAPController.instance.products.ContainsKey(ids[i])) {
                            allOwned = allOwned && IAPController.instance.products[ids[i]].owned;
                        }
                    }
                    break;
                default:
                    allOwned = owned;
                    break;
            }
            return allOwned;
        }

        /// <summary>
        /// A limitedDiscount of exactly 100 means no sale. Otherwise the sale lasts until saleEnd,
        /// compared against UtcNow, so saleEnd is read as UTC. ParseExact throws if saleEnd is null
        /// or not in DATE_FORMAT.
        /// </summary>
        public bool OnSale() {
            return limitedDiscount != 100f && DateTime.UtcNow < DateTime.ParseExact(saleEnd, DATE_FORMAT, CultureInfo.InvariantCulture);
        }
    }
    [System.Serializable]
    public class PurchaseRequest {
        public int product = -1;
        public string user = string.Empty;
        public string token = string.Empty;
        public string type = string.Empty;
        public PurchaseRequest(int product = -1, string user = null, string token = null, string type = null) {
            this.product = product;
            this.user = user;
            this.token = token;
            this.type = type;
        }

        public static PurchaseRequest CreateFromJSON(string jsonString, bool unEscape = false) {
            return JsonUtility.FromJson<PurchaseRequest>((unEscape) ? WWW.UnEscapeURL(jsonString) : jsonString);
        }

        public string ToJSON(bool escape = false) {
            return (escape) ? WWW.EscapeURL(JsonUtility.ToJson(this)) : JsonUtility.ToJson(this);
        }
    }
    [System.Serializable]
    public class PurchaseResult {
        public bool success = false;
        /// <summary>
        /// Credits charged by the server; MakePurchaseRequest subtracts this locally whether or not
        /// success is true.
        /// </summary>
        public int paid = 0;
        public int product = -1;
        public string user = string.Empty;
        public string error = string.Empty;
        public string type = string.Empty;

        public PurchaseResult(bool success = false, int product = -1, string user = null, int paid = 0, string error = null, string type = null) {
            this.success = success;
            this.product = product;
            this.user = user;
            this.paid = paid;
            this.error = error;
            this.type = type;
        }

        public static PurchaseResult CreateFromJSON(string jsonString, bool unEscape = false) {
            return JsonUtility.FromJson<PurchaseResult>((unEscape) ? WWW.UnEscapeURL(jsonString) : jsonString);
        }

        public string ToJSON(bool escape = false) {
            return (escape) ? WWW.EscapeURL(JsonUtility.ToJson(this)) : JsonUtility.ToJson(this);
        }
    }

    /// <summary>
    /// Invoked only when the response names the saved user and a product present in products.
    /// Transport errors and mismatched responses never reach it.
    /// </summary>
    public delegate void ProductPurchaseCallback(PurchaseResult result);

    /// <summary>
    /// Each request URL is built as one of these endpoints, then REQUEST_PARAM, then the escaped
    /// JSON request.
    /// </summary>
    private static readonly ObscuredString MOBILE_BUY_PRODUCTS_URL = "https://game-backend.example/neonfm/access/unsecure/user_buy_products.php?";
    private static readonly ObscuredString MOBILE_PULL_PRODUCTS_URL = "https://game-backend.example/neonfm/access/unsecure/pull_user_products.php?";
    private static readonly ObscuredString REQUEST_PARAM = "REQUEST_JSON=";

    /// <summary>
    /// Shared by both request coroutines. Each clears it and turns it into a string before its
    /// first yield, so overlapping requests do not mix their URLs.
    /// </summary>
    private static StringBuilder urlHelper = new StringBuilder(500);

    /// <summary>
    /// Keyed by ids[0] of each entry. Filled and replaced wholesale by MakePullProductsRequest, and
    /// its owned flags are changed in place by purchases and OnLogout.
    /// </summary>
    public Dictionary<int, ProductInfo> products = new Dictionary<int, ProductInfo>();
    public TextMeshProUGUI GoldCreditText, SilverCreditText;
    public bool productsPulled = false;
    /// <summary>
    /// Once true, ProductInfoCallback ignores later price results.
    /// </summary>
    public bool pricesPulled = false;
    /// <summary>
    /// Holds "$" plus the default price from Start until the store supplies its own formatted
    /// strings.
    /// </summary>
    public string[] formattedPrices;
    public float[] unformattedPrices;
    public DateTime[] saleExpireTime;
    /// <summary>
    /// Credits granted per coin pack, indexed by app index. Start does not allocate it, so it must
    /// be filled in the inspector with an entry for each item.
    /// </summary>
    public int[] numGoldCreditsPurchase;
    #endregion

    #region Client Methods

    /// <summary>
    /// The type string tells the server which kind of product is being bought. The coroutine runs
    /// on the static instance, not necessarily this object.
    /// </summary>
    public void BuySong(int productID, ProductPurchaseCallback callback) {
        instance.StartCoroutine(MakePurchaseRequest(productID, "SONG", callback));
    }

    public void BuySongPack(int productID, ProductPurchaseCallback callback) {
        instance.StartCoroutine(MakePurchaseRequest(productID, "SONG_PACK", callback));
    }

    public void BuySongUnlock(int productID, ProductPurchaseCallback callback) {
        instance.StartCoroutine(MakePurchaseRequest(productID, "SONG_UNLOCK", callback));
    }

    /// <summary>
    /// Clears ownership locally but keeps the catalog, so prices still show. OnLogin re-pulls the
    /// catalog and replaces each entry with the server's copy.
    /// </summary>
    public void OnLogout() {
        List<int> productKeys = new List<int>(products.Keys);
        for(int i = 0; i < productKeys.Count; i++){
            products[productKeys[i]].owned = false;
        }
    }
    public void OnLogin(){
        GetProductInfo();
    }
    /// <summary>
    /// Sends the saved login name and token with the product id and type. On a good response it
    /// merges ownership, then deducts the credits paid, refreshes the labels and calls back.
    /// </summary>
    private IEnumerator MakePurchaseRequest(int productID, string type, ProductPurchaseCallback callback) {
        urlHelper.Clear();
        urlHelper.Append(MOBILE_BUY_PRODUCTS_URL);
        urlHelper.Append(REQUEST_PARAM);
        urlHelper.Append(new PurchaseRequest(productID, SaveData.GetString("mobile-login-un"), SaveData.GetString("mobile-login-token"), type).ToJSON(true));
        WWW purchaseRequest = new WWW(urlHelper.ToString());
        yield return purchaseRequest;

        PurchaseResult result = null;

        // On a transport error the response is only logged: no state changes and the callback is
        // not invoked.
        if (string.IsNullOrEmpty(purchaseRequest.error)) {
            result = PurchaseResult.CreateFromJSON(purchaseRequest.text, true);
            // Ignores responses for a different user, such as one from before an account switch,
            // and for products not in the catalog.
            if (result.user == SaveData.GetString("mobile-login-un") && instance.products.ContainsKey(result.product) && instance.products[result.product] != null) {
                // Logged before the owned flags change, so GetCost still gives the price the item
                // had before the purchase.
                SocialPluginManager.LogProductPurchase(instance.products[result.product].name, instance.products[result.product].GetCost());

                // ORed with success, so a failed response never clears ownership the client
                // already had.
                instance.products[result.product].owned = instance.products[result.product].owned || result.success;

                if (instance.products[result.product].owned) {
                    if (instance.products[result.product].type == ProductInfo.SONG_PACK) {
                        List<int> productKeys = new List<int>(instance.products.Keys);
                        // Runs from index 0, so it covers the pack's own entry as well as its
                        // members. Each id must be a key in products or the lookup throws. Every
                        // SONG_UNLOCK with a matching song name is marked owned too.
                        for (int i = 0; i < instance.products[result.product].ids.Length; i++) {
                            instance.products[instance.products[result.product].ids[i]].owned = instance.products[instance.products[result.product].ids[i]].owned || result.success;
                            //iterate thru and unlock songs
                            for (int j = 0; j < productKeys.Count; j++) {
                                if (instance.products[productKeys[j]].type == ProductInfo.SONG_UNLOCK && instance.products[productKeys[j]].name == instance.products[instance.products[result.product].ids[i]].name) {
                                    instance.products[productKeys[j]].owned = instance.products[productKeys[j]].owned || instance.products[result.product].owned;
                                }
                            }
                        }
                    } else if (instance.products[result.product].type == ProductInfo.SONG) {
                        // Owning the full song also marks its same-named SONG_UNLOCK entries
                        // owned.
                        List<int> productKeys = new List<int>(instance.products.Keys);
                        //iterate thru and unlock songs
                        for (int i = 0; i < productKeys.Count; i++) {
                            if (instance.products[productKeys[i]].type == ProductInfo.SONG_UNLOCK && instance.products[productKeys[i]].name == instance.products[result.product].name) {
                                instance.products[productKeys[i]].owned = instance.products[productKeys[i]].owned || instance.products[result.product].owned;
                            }
                        }

                    } else if (instance.products[result.product].type == ProductInfo.SONG_UNLOCK) {

                    }
                }

                // Deducts result.paid locally so the labels update without another round trip.
                InGameCredits.DeductCreditsLocal(result.paid, true);
                UpdateCreditsDisplays();
                productsUpdated = true;
                callback(result);
            }
        } else {
            Debug.Log("error " + purchaseRequest.error);
        }
    }

    #endregion

    #region Lifecycle Methods

    /// <summary>
    /// The last controller to wake becomes the instance that every static path and ProductInfo
    /// reads.
    /// </summary>
    void Awake() {
        instance = this;
    }

    /// <summary>
    /// Builds one consumable store ID per item with its default price and gives the same list to
    /// every platform. It then starts the store asynchronously; CreatedCallback runs when it is
    /// ready.
    /// </summary>
    void Start() {
        if (created){
            return;
        }
        created = true;
        InAppPurchaseID[] appIDs = new InAppPurchaseID[NUM_IN_APP_IDS];
        for (int i = 0; i < appIDs.Length; ++i) {
            appIDs[i] = new InAppPurchaseID(items[i], iapPrices[i], CURRENCY_SYMBOL, InAppPurchaseTypes.Consumable);
        }
        formattedPrices = new string[appIDs.Length];
        unformattedPrices = new float[appIDs.Length];
        saleExpireTime = new DateTime[appIDs.Length];
        for (int i = 0; i < formattedPrices.Length; i++) {
            // Decimal formatting follows the current culture, for example "$1.99" for 1.99m.
            formattedPrices[i] = CURRENCY_SYMBOL + iapPrices[i];
            unformattedPrices[i] = (float)iapPrices[i];
        }
        var iapDescriptor = new InAppPurchaseDesc();
        iapDescriptor.Testing = false; // <---Turn this off when submitting to the stores!
        iapDescriptor.ClearNativeCache = false; // <---Turn this off when submitting to the stores!

        iapDescriptor.Editor_InAppIDs = appIDs;

        iapDescriptor.WinRT_InAppPurchaseAPI = InAppPurchaseAPIs.MicrosoftStore;
        iapDescriptor.WinRT_MicrosoftStore_InAppIDs = appIDs;

        iapDescriptor.WP8_InAppPurchaseAPI = InAppPurchaseAPIs.MicrosoftStore;
        iapDescriptor.WP8_MicrosoftStore_InAppIDs = appIDs;

        iapDescriptor.BB10_InAppPurchaseAPI = InAppPurchaseAPIs.BlackBerryWorld;
        iapDescriptor.BB10_BlackBerryWorld_InAppIDs = appIDs;

        iapDescriptor.iOS_InAppPurchaseAPI = InAppPurchaseAPIs.AppleStore;
        iapDescriptor.iOS_AppleStore_InAppIDs = appIDs;
        iapDescriptor.iOS_AppleStore_SharedSecretKey = "YOUR_APPLE_SHARED_SECRET";

        iapDescriptor.Android_InAppPurchaseAPI = InAppPurchaseAPIs.GooglePlay;
        iapDescriptor.Android_GooglePlay_InAppIDs = appIDs;
        iapDescriptor.Android_GooglePlay_Base64Key = "YOUR_GOOGLE_PLAY_BASE64_KEY";
        iapDescriptor.Android_Amazon_InAppIDs = appIDs;
        iapDescriptor.Android_Samsung_InAppIDs = appIDs;
        iapDescriptor.Android_Samsung_ItemGroupID = string.Empty;

        // Nothing can be bought until this finishes; BuyCoins assumes MainInAppAPI is already set.
        InAppPurchaseManager.Init(iapDescriptor, new InAppPurchaseCreatedCallbackMethod(CreatedCallback));
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// Denominations outside 0 to NUM_IN_APP_IDS - 1 are ignored and leave inDialogue false.
    /// </summary>
    public void BuyCoins(int denomination) {
        if(denomination >= 0 && denomination < NUM_IN_APP_IDS) {
            inDialogue = true;
            InAppPurchaseManager.MainInAppAPI.Buy(items[denomination], BuyAppCallback);
        }
    }

    /// <summary>
    /// The results go to restoreAppsCallback.
    /// </summary>
    private void restoreClicked() {
        InAppPurchaseManager.MainInAppAPI.Restore(restoreAppsCallback);
    }

    public void GetPriceInfo() {
        InAppPurchaseManager.MainInAppAPI.GetProductInfo(ProductInfoCallback);
    }

    /// <summary>
    /// Safe to call again after login: entries are overwritten by key rather than duplicated.
    /// </summary>
    public void GetProductInfo() {
        instance.StartCoroutine(MakePullProductsRequest());
    }

    /// <summary>
    /// Merges the returned products into products by ids[0], replacing existing entries wholesale.
    /// Entries the server leaves out stay as they were. Each returned product needs at least one
    /// id.
    /// </summary>
    private IEnumerator MakePullProductsRequest() {
        urlHelper.Clear();
        urlHelper.Append(MOBILE_PULL_PRODUCTS_URL);
        urlHelper.Append(REQUEST_PARAM);
        urlHelper.Append(new PullProductsRequest(SaveData.GetString("mobile-login-un"), SaveData.GetString("mobile-login-token")).ToJSON(true));
        WWW purchaseRequest = new WWW(urlHelper.ToString());
        yield return purchaseRequest;

        if (string.IsNullOrEmpty(purchaseRequest.error)) {
            PullProductsResult result = PullProductsResult.CreateFromJSON(purchaseRequest.text, true);
            // Drops the result if the login has changed since the request was sent.
            if (result.user == SaveData.GetString("mobile-login-un")) {
                for(int i = 0; i < result.products.Length; i++){
                    if(products.ContainsKey(result.products[i].ids[0])){
                        products[result.products[i].ids[0]] = result.products[i];
                    } else {
                        products.Add(result.products[i].ids[0], result.products[i]);
                    }
                }
                productsPulled = true;             
                productsUpdated = true;
            }
        } else {
            Debug.Log("error " + purchaseRequest.error);
        }
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// The succeeded flag is not checked; interrupted purchases and prices are requested either
    /// way.
    /// </summary>
    void CreatedCallback(bool succeeded) {
        InAppPurchaseManager.MainInAppAPI.AwardInterruptedPurchases(AwardInterruptedPurchases);
        GetPriceInfo();
    }

    /// <summary>
    /// Only logs for recognised IDs; nothing is granted here.
    /// </summary>
    private void AwardInterruptedPurchases(string inAppID, bool succeeded) {
        int appIndex = InAppPurchaseManager.MainInAppAPI.GetAppIndexForAppID(inAppID);
        if (appIndex != -1) {
            Debug.Log("Award Interrupt called");
        }
    }

    /// <summary>
    /// Matches each store result to a denomination by ID and stores its formatted price. Unknown
    /// IDs are skipped, and denominations the store omits keep their default string. Prices are
    /// applied only on the first successful result.
    /// </summary>
    private void ProductInfoCallback(InAppPurchaseInfo[] priceInfos, bool succeeded) {
        if(succeeded && !pricesPulled){
            for(int i = 0; i < priceInfos.Length; i++){
                int denominationIndex = -1;
                if (priceInfos[i].ID == items[0]) {
                    denominationIndex = 0;
                }
                else if (priceInfos[i].ID == items[1]) {
                    denominationIndex = 1;
                }
                else if (priceInfos[i].ID == items[2]) {
                    denominationIndex = 2;
                }
                else if (priceInfos[i].ID == items[3]) {
                    denominationIndex = 3;
                }
                else if (priceInfos[i].ID == items[4]) {
                    denominationIndex = 4;
                }
                else if (priceInfos[i].ID == items[5]) {
                    denominationIndex = 5;
                }
                if (denominationIndex != -1) {
                    formattedPrices[denominationIndex] = priceInfos[i].FormattedPrice;
                }
            }
            pricesPulled = true;
        }
    }

    /// <summary>
    /// Clears inDialogue first so every outcome ends the dialogue state. Credits are granted only
    /// when the purchase succeeded, the ID maps to an index and a receipt came back; a success with
    /// an empty receipt does nothing here.
    /// </summary>
    private void BuyAppCallback(string inAppID, string receipt, bool succeeded) {
        inDialogue = false;
        int appIndex = InAppPurchaseManager.MainInAppAPI.GetAppIndexForAppID(inAppID);
        if (succeeded && appIndex != -1) {
            if (!string.IsNullOrEmpty(receipt)) { // vanilla apple / google play
                StartCoroutine(ParsePurchase(appIndex, receipt));
            } else { // Amazon & Microsoft

            }
        } else if (succeeded) {
            Debug.Log("index negative but was success, how?");
        }
        else {
            Debug.Log("Failed: " + inAppID + Environment.NewLine);
        }
    }

    /// <summary>
    /// Looks up the credits for the pack, waits for the InGameCredits.AddCredits coroutine to
    /// finish with the receipt, then plays the purchase effects.
    /// </summary>
    private IEnumerator ParsePurchase(int appIndex, string receipt = null) {
        int l_numGoldCredits = 0;
        l_numGoldCredits = numGoldCreditsPurchase[appIndex];

        yield return StartCoroutine(InGameCredits.AddCredits(this, l_numGoldCredits, 0, receipt));

        PlayCoinPurchaseEffects();
    }

    /// <summary>
    /// Both labels must be assigned, since they are written without null checks.
    /// </summary>
    public void UpdateCreditsDisplays() {
        GoldCreditText.text = InGameCredits.GoldCredits.ToString();
        SilverCreditText.text = InGameCredits.SilverCredits.ToString();
    }

    /// <summary>
    /// Closes the purchase window, refreshes the credit labels, then triggers the coin effect
    /// method through SendMessage.
    /// </summary>
    public void PlayCoinPurchaseEffects() {
        UIMobilePurchaseWindow.HideWindow();
        UpdateCreditsDisplays();
        SendMessage(ENTER_COIN_EFFECT_METHOD_NAME);
    }

    /// <summary>
    /// Looks up the index of each restored ID but takes no further action.
    /// </summary>
    void restoreAppsCallback(string inAppID, bool succeeded) {
        int appIndex = InAppPurchaseManager.MainInAppAPI.GetAppIndexForAppID(inAppID);
        if (appIndex != -1) {
        }
    }
    #endregion
}

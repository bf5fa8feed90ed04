/*
 * Shows one song pack from the shared product table and runs its purchase flow. PopulateInfo
 * stores the pack's product id and calls RefreshInfo, which copies name, owned state, discounts,
 * sale end time, cost and per-song banners into the UI. BuyPack opens a confirm popup whose accept
 * and decline callbacks lead to BuySongPackCallback, which refreshes the display. Update ticks a
 * sale countdown every frame while the pack is on sale. The interactable flag blocks repeat
 * purchases while a popup or purchase is pending.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISongPackDisplay : MonoBehaviour
{
    /// <summary>
    /// Marker for "not yet populated"; InfoSet compares productID and songsInPack against it.
    /// </summary>
    private const int INFO_NOT_SET = -1;

    [SerializeField] private TextMeshProUGUI name;
    [SerializeField] private GameObject saleIcon;
    [SerializeField] private TextMeshProUGUI saleTime;
    [SerializeField] private TextMeshProUGUI coinNumber;
    [SerializeField] private GameObject coinCheck;
    [SerializeField] private TextMeshProUGUI discountNumber;
    [SerializeField] private UIBannerInfo[] bannerDisplays;
    [SerializeField] private GameObject[] bannerChecks;
    [SerializeField] private Image dim;
    /// <summary>
    /// Stays at the marker until RefreshInfo finds the product, so InfoSet only turns true after a
    /// successful refresh.
    /// </summary>
    private int songsInPack = INFO_NOT_SET;
    private int productID = INFO_NOT_SET;
    private float discount = INFO_NOT_SET;
    private float limitedDiscount = INFO_NOT_SET;
    private DateTime saleExpireTime;
    private bool countingDown;

    private static string discountFormat = string.Empty;
    private static string titleFormat = string.Empty;

    private bool interactable = true;

    private int[] songProductIDs = null;

    public static void Localize(string localTitleFormat, string localDiscountFormat)
    {
        titleFormat = string.Empty;
        discountFormat = localDiscountFormat;
    }

    public bool InfoSet()
    {
        return !(productID == INFO_NOT_SET || songsInPack == INFO_NOT_SET);
    }

    public void BuyPack()
    {
        if (InfoSet() && interactable)
        {
            // Cleared before the popup opens so repeated taps cannot queue a second purchase. It
            // is restored by DeclineBuyPack, or by RefreshInfo once the pack's owned state is
            // known.
            interactable = false;
            string coinStr = IAPController.instance.products[productID].GetCost() + " <sprite=18>";
            UIConfirmPopupController.Set(UIConfirmPopup.ConfirmType.BuyProductForCost, IAPController.instance.products[productID].GetCost(), IAPController.instance.products[productID].name, coinStr, AcceptBuyPack, DeclineBuyPack);
            UIConfirmPopupController.Show(UIConfirmPopup.ConfirmType.BuyProductForCost);            
        }
    }

    public void AcceptBuyPack()
    {
        // The gold check runs again here because the balance may change while the popup is open.
        // On the insufficient path, DeclineBuyPack makes the display tappable again.
        if (InGameCredits.GoldCredits >= IAPController.instance.products[productID].GetCost())
        {
            IAPController.ProductPurchaseCallback callback = new IAPController.ProductPurchaseCallback(BuySongPackCallback);
            IAPController.instance.BuySongPack(productID, callback);            
        }
        else
        {
            UIConfirmPopupController.ShowInsufficientPopup();
            DeclineBuyPack();
        }
    }

    public void DeclineBuyPack()
    {
        interactable = true;
    }

    public void BuySongPackCallback(IAPController.PurchaseResult result)
    {
        // Uses Unity's overloaded null check, so a display destroyed before the purchase finishes
        // is skipped. Results for other products are ignored.
        if(result != null && this != null && gameObject != null && result.product == productID)
        {
            RefreshInfo();
        }
    }

    public void RefreshInfo()
    {
        if (IAPController.instance.products.ContainsKey(productID))
        {
            name.text = string.Format("<color=#00CCCC>{0}</color>", IAPController.instance.products[productID].name);
            coinCheck.SetActive(IAPController.instance.products[productID].GetOwned());
            dim.enabled = IAPController.instance.products[productID].GetOwned();
            interactable = !IAPController.instance.products[productID].GetOwned();
            // Both discounts are read before RefreshSaleDisplay, which formats them.
            discount = IAPController.instance.products[productID].discount;
            limitedDiscount = IAPController.instance.products[productID].limitedDiscount;
            // ParseExact throws if saleEnd does not match this exact pattern.
            saleExpireTime = DateTime.ParseExact(IAPController.instance.products[productID].saleEnd, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            RefreshSaleDisplay();
            // ids holds the pack itself at index 0 and its songs after it. For example, four ids
            // give three songs, copied from ids[1] to ids[3].
            songsInPack = IAPController.instance.products[productID].ids.Length - 1; // first id is the pack itself
            songProductIDs = new int[songsInPack];            
            for (int i = 0; i < songsInPack; ++i)
            {
                songProductIDs[i] = IAPController.instance.products[productID].ids[i + 1];      // +1 because index 0 is the pack info
            }
            RefreshCostDisplay();

            // Banner slots beyond the pack's song count are hidden, so a prefab can have more
            // slots than songs.
            for (int i = 0; i < bannerDisplays.Length; ++i)
            {
                if (i < songProductIDs.Length)
                {
                    bannerDisplays[i].gameObject.SetActive(true);
                    bannerDisplays[i].SetInfo(IAPController.instance.products[songProductIDs[i]].name, IAPController.instance.products[songProductIDs[i]].banner);
                       
                }
                else
                {
                    bannerDisplays[i].gameObject.SetActive(false);
                }
            }

            for (int i = 0; i < bannerChecks.Length; ++i)
            {
                if (i < songProductIDs.Length)
                {
                    // A song's check mark shows only while the whole pack is unowned, marking
                    // songs the player already has.
                    bannerChecks[i].SetActive(!IAPController.instance.products[productID].GetOwned() && IAPController.instance.products[songProductIDs[i]].GetOwned());
                }
                else
                {
                    bannerChecks[i].SetActive(false);
                }
            }
        }
    }

    public void PopulateInfo(int productID)
    {
        this.productID = productID;

        RefreshInfo();
    }

    private void RefreshSaleDisplay()
    {
        bool onSale = IAPController.instance.products[productID].OnSale();
        saleIcon.SetActive(onSale);
        countingDown = onSale;
        RefreshDiscountDisplay();
    }

    private void RefreshDiscountDisplay()
    {
        if (IAPController.instance.products[productID].OnSale())
        {
            // The discount is taken as a percent off. For example, limitedDiscount 30 gives
            // (100-30)/100 = 0.7, shown as "70%". When no format is set, the text is left empty.
            discountNumber.text = !string.IsNullOrEmpty(discountFormat) ? string.Format(discountFormat, string.Format("{0:0%}", (100f - limitedDiscount) / 100f)) : string.Empty;
        }
        else
        {
            discountNumber.text = !string.IsNullOrEmpty(discountFormat) ? string.Format(discountFormat, string.Format("{0:0%}", (100f - discount) / 100f)) : string.Empty;
        }
    }

    private void RefreshCostDisplay()
    {
        int cost = IAPController.instance.products[productID].GetCost();
        // A cost of zero or less is shown as 0 and ticks the coin check.
        if (cost <= 0)
        {
            cost = 0;
            coinCheck.SetActive(true);
        }        
        coinNumber.text = cost.ToString();
    }

    private void UpdateSaleDisplay()
    {
        if (countingDown)
        {
            TimeSpan left = saleExpireTime.Subtract(DateTime.UtcNow);
            // TotalHours folds days into hours. For example, 1 day 2h 5m 9s shows as "26.05.09".
            int hours = (int)Mathf.Floor((float)left.TotalHours);
            if (left.TotalSeconds > 0)
            {
                saleTime.text = string.Format("{0:D2}.{1:D2}.{2:D2}", hours, left.Minutes, left.Seconds);
            }
            else
            {
                // Once the countdown passes zero, the sale state is re-read from the product,
                // which can stop the countdown and hide the icon.
                RefreshSaleDisplay();
            }

        }
    }

    private void OnEnable()
    {
        // Re-syncs owned and sale state each time the display is re-enabled, but only after it has
        // been populated once.
        if(InfoSet())
        {
            RefreshInfo();
        }
    }

    private void Update()
    {
        UpdateSaleDisplay();
    }
}

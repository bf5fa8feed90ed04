/*
 * Drives the coin purchase window as a scene singleton whose static methods do nothing before
 * Awake. Showing the window resets the scrollbar. On the first show only, it starts PullPrices,
 * which asks IAPController for prices if they are not yet pulled, waits frame by frame until they
 * arrive, and then fills each tier's price, coin count, bonus and sale labels. Later shows only
 * restart the sale countdown. The text arrays are indexed by tier and must be at least as long as
 * IAPController's formattedPrices.
 */
using TMPro;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIMobilePurchaseWindow : MonoBehaviour
{
  private static UIMobilePurchaseWindow instance;

	public TextMeshProUGUI[] coinPurchaseTexts;
	public TextMeshProUGUI[] coinTokenTexts;
  public TextMeshProUGUI[] coinBonusTexts;
	public TextMeshProUGUI[] coinSaleTexts;

  private bool pricesSet = false;
	
	public Scrollbar scrollbar;
	
	public GameObject unlockedImage;
	public GameObject lockedImage;
	
	public Image unlockedDim;
	
	public TextMeshProUGUI unlockCostDisplay;
	
	public GameObject windowObject;
  private TimeSpan[] saleTimeRemaining;
  private int[] saleSecsRemaining;

	private void Awake()
  {
    instance = this;
	}
	
	/// <summary>
	/// Both static toggles also hide the song pack window, so opening or closing this window
	/// through them leaves the pack window closed.
	/// </summary>
	public static void HideWindow()
  {
		if(instance != null)
    {
      instance.Hide();
      UISongPackWindow.HideWindow();
    }
	}
	
	public static void ShowWindow()
  {
		if(instance != null)
    {
      instance.Show();
      UISongPackWindow.HideWindow();
    }
	}

  public static void SetWindow(bool purchasedUnlock)
  {
    if(instance != null)
    {
      instance.Set(purchasedUnlock);
    }
  }

	public void Show()
  {
    windowObject.SetActive(true);
		scrollbar.value = 1.0f;
    if(!pricesSet)
    {
      instance.StartCoroutine(PullPrices());
    }
    else
    {
      StartCoroutine(UpdateSaleTimes());
    }
	}

  public void Set(bool purchasedUnlock)
  {
    unlockCostDisplay.text = IAPController.unlockUserCost.ToString();
	  unlockedImage.SetActive(purchasedUnlock);
		unlockedDim.enabled = purchasedUnlock;
		lockedImage.SetActive(!purchasedUnlock);
  }
	
	/// <summary>
	/// The activeSelf guard means hiding an already closed window touches neither the cost popup
	/// nor the coroutines.
	/// </summary>
	public void Hide()
  {
    if(windowObject.activeSelf)
    {
      windowObject.SetActive(false);
      UIConfirmPopupController.Hide(UIConfirmPopup.ConfirmType.BuyProductForCost, true);
      // Stops the price wait and sale countdowns; a reopen starts the countdown again.
      StopAllCoroutines();
    }
	}

  public IEnumerator PullPrices()
  {
    if(IAPController.instance.pricesPulled)
    {
      SetPriceDisplays();
    }
    else
    {
      IAPController.instance.GetPriceInfo();
      while(!IAPController.instance.pricesPulled)
      {
        yield return null;
      }
      SetPriceDisplays();
    }
  }

  public void SetPriceDisplays()
  {
    float[] coinPurchaseAmounts = new float[IAPController.instance.formattedPrices.Length];
    float[] coinUnitPrices = new float[IAPController.instance.formattedPrices.Length];
    for(int i = 0; i < IAPController.instance.formattedPrices.Length; i++)
    {
      coinPurchaseTexts[i].text = IAPController.instance.formattedPrices[i];
      coinPurchaseAmounts[i] = IAPController.instance.numGoldCreditsPurchase[i];
      coinTokenTexts[i].text = coinPurchaseAmounts[i].ToString("F0");
      coinUnitPrices[i] = IAPController.instance.unformattedPrices[i];
      if(coinBonusTexts[i] != null)
      {
        // The bonus is measured against tier 0's price per coin. Example: tier 0 at 0.99 for 100
        // coins gives 0.0099 per coin. A tier at 4.99 for 600 coins would buy 504.04 coins at that
        // rate, so 600 / 504.04 - 1 = 0.1904, which shows as Ceil(19.04) = 20%. Tier 0 itself
        // yields 0, so its bonus badge is hidden.
        float basePricePerCoin = coinUnitPrices[0] / coinPurchaseAmounts[0];
        float baseAmountForPrice = coinUnitPrices[i] / basePricePerCoin;
        float percentIncrease = (coinPurchaseAmounts[i] / baseAmountForPrice) - 1.0f;
        // Because of Ceil, any positive bonus, however small, shows as at least 1%.
        if(Mathf.Ceil(percentIncrease * 100.0f) > 0)
        {
          coinBonusTexts[i].transform.parent.gameObject.SetActive(true);
          coinBonusTexts[i].text = Mathf.Ceil(percentIncrease * 100.0f).ToString("F0") + "<size=70%><voffset=7>%</voffset></size>";
        }
        else
        {
          coinBonusTexts[i].transform.parent.gameObject.SetActive(false);
        }
      }
        
      // If the remaining span has a positive Seconds component, the countdown coroutine starts;
      // otherwise this tier's sale badge is hidden at once.
      if(IAPController.instance.saleExpireTime[i].Subtract(DateTime.Now).Seconds > 0)
      {
        StopCoroutine(UpdateSaleTimes());
        StartCoroutine(UpdateSaleTimes());
      }
      else
      {
        coinSaleTexts[i].transform.parent.gameObject.SetActive(false);
      }
    }

    pricesSet = true;
  }

  public IEnumerator UpdateSaleTimes()
  {
    int expiredSales = 0;
    saleTimeRemaining = new TimeSpan[coinSaleTexts.Length];
    saleSecsRemaining = new int[coinSaleTexts.Length];
    // Loop runs while any sale is still counting.
    while(expiredSales < IAPController.instance.saleExpireTime.Length)
    {
      // The count starts again on every frame; the loop ends only after a pass in which every sale
      // has expired, and each pass rewrites all badges.
      expiredSales = 0;
      for(int i = 0; i < IAPController.instance.saleExpireTime.Length; i++)
      {
        if(i < IAPController.instance.saleExpireTime.Length)
        {
          saleTimeRemaining[i] = IAPController.instance.saleExpireTime[i].Subtract(DateTime.Now);
          // Example: 1 h 2 m 3 s gives 3600 + 120 + 3 = 3723.
          saleSecsRemaining[i] = (saleTimeRemaining[i].Hours * 60 * 60) +
            (saleTimeRemaining[i].Minutes * 60) + 
            saleTimeRemaining[i].Seconds;
        }
        else
        {
          saleSecsRemaining[i] = 0;
        }

        if(saleSecsRemaining[i] > 0)
        {
          coinSaleTexts[i].transform.parent.gameObject.SetActive(true);
          coinSaleTexts[i].text = string.Format("{0:hh\\.mm\\.ss}", saleTimeRemaining[i]);
        }
        else
        {
          coinSaleTexts[i].transform.parent.gameObject.SetActive(false);
          expiredSales++;
        }
      }
      yield return null;
    }
  }
	
	public void OnHitBuyCoins(int purchaseTier){
		IAPController.instance.BuyCoins(purchaseTier);
	}
}

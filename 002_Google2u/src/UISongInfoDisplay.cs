/*
 * Shows one song's details and handles buying the song or its unlock with in-game gold.
 * PopulateDisplay stores the lock state, fills the text, resets both purchase controls to dimmed
 * and disabled, and builds the pack label and store buttons. It then fills product data from
 * IAPController at once, or later from a coroutine run on IAPController that OnDestroy stops. A
 * purchase disables both buttons and shows the BuyProductForCost popup. Accepting either buys
 * through IAPController with a callback or shows the insufficient popup and declines, and the
 * decline and callback handlers re-enable buttons from ownership.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UISongInfoDisplay : MonoBehaviour
{
	/// <summary>
	/// Marks a product ID for which no product with this song's name and the matching type was
	/// found; while an ID holds this value, its purchase methods do nothing.
	/// </summary>
	private const int INFO_NOT_SET = -1;
	
	[SerializeField] private RawImage bannerImage;
	[SerializeField] private TextMeshProUGUI artistField;
	[SerializeField] private TextMeshProUGUI titleField;
  [SerializeField] private TextMeshProUGUI genreField;
	[SerializeField] private TextMeshProUGUI bioField;
	[SerializeField] private TextMeshProUGUI unlockField;

  [SerializeField] private Image buyDim;
	[SerializeField] private Button buyButton;
	[SerializeField] private TextMeshProUGUI buyCostField;
	[SerializeField] private Image buyCheck;

  [SerializeField] private Image unlockDim;
	[SerializeField] private Button unlockButton;
	[SerializeField] private TextMeshProUGUI unlockCostField;
	[SerializeField] private Image unlockCheck;

	[SerializeField] private UIMusicStoreButton[] storeButtons;

	[SerializeField] private Button packButton;
	[SerializeField] private TextMeshProUGUI packInfo;

	private int buyProductID = INFO_NOT_SET;
	private int unlockProductID = INFO_NOT_SET;

	private bool isUnlockable;
	private bool isUnlocked;
	private int levelLock;
	private float percentage;

  private string unlockedText = string.Empty;
	private string levelLockedText = "{0}";
	private string scoreLockedText = "{0}{1}{2}";

	private string uniqueSongName = string.Empty;
  private string lockSongTitle = string.Empty;
	private string difficultyName = string.Empty;

	private string packLabelText = string.Empty;
  private Coroutine pullRoutine;

  /// <summary>
  /// packLabelText is stored only when one of the other three texts differs. These strings are read
  /// when the display is populated, so call this first.
  /// </summary>
  public void Localize(string unlockedText, string levelLockedText, string scoreLockedText, string packLabelText)
  {
    if(this.unlockedText != unlockedText || this.levelLockedText != levelLockedText || this.scoreLockedText != scoreLockedText)
    {
      this.unlockedText = unlockedText;
      this.levelLockedText = levelLockedText;
      this.scoreLockedText = scoreLockedText;
      this.packLabelText = packLabelText;
    }
  }

  /// <summary>
  /// The coroutine runs on IAPController, not on this object, so it has to be stopped here;
  /// otherwise it would later call PopulateProductInfo on a destroyed display.
  /// </summary>
  private void OnDestroy()
  {
    if(pullRoutine != null)
    {
      if(IAPController.instance != null)
      {
        IAPController.instance.StopCoroutine(pullRoutine);
      }
      pullRoutine = null;
    }
  }

  private IEnumerator PullProductInfo()
  {
    // StartCoroutine runs this body up to its first yield at once, so when PopulateDisplay starts
    // it, this check is true and the wait happens.
    if(!IAPController.instance.productsPulled)
    {
      while(!IAPController.instance.productsPulled)
      {
        yield return null;
      }
      PopulateProductInfo();
      pullRoutine = null;
    }
  }
	
	public void PopulateProductInfo()
  {
    // Resetting IDs.
    unlockProductID = INFO_NOT_SET;
    buyProductID = INFO_NOT_SET;

    if(unlockField == null || buyCostField == null || buyCheck == null || buyButton == null || buyDim == null ||
      unlockCostField == null || unlockCheck == null || unlockButton == null || unlockDim == null)
    {
      Debug.Log("PopulateProductInfo: one of more fields are null.");
      return;
    }

    bool songOwned = false;
    int songCost = 0;

    bool unlockOwned = false;
    int unlockCost = 0;

    // The keys are copied to a list before the loop. A product counts only if its name equals
    // uniqueSongName. If several products of one type match, the last key visited decides, and
    // only the first entry of ids is used.
    List<int> productKeys = new List<int>(IAPController.instance.products.Keys);
    for(int i = 0; i < productKeys.Count; i++)
    {
      if(IAPController.instance.products[productKeys[i]] != null && uniqueSongName == IAPController.instance.products[productKeys[i]].name)
      {
        if(IAPController.instance.products[productKeys[i]].type == "SONG_UNLOCK")
        {
          unlockProductID = IAPController.instance.products[productKeys[i]].ids[0];
          unlockOwned = IAPController.instance.products[productKeys[i]].GetOwned();
          unlockCost = IAPController.instance.products[productKeys[i]].GetCost();
        }
        else if(IAPController.instance.products[productKeys[i]].type == "SONG")
        {
          buyProductID = IAPController.instance.products[productKeys[i]].ids[0];
          songOwned = IAPController.instance.products[productKeys[i]].GetOwned();
          songCost = IAPController.instance.products[productKeys[i]].GetCost();
        }
      }
    }

    // The unlock text follows a priority: already unlocked first, then a level lock, then a score
    // requirement.
    if(isUnlockable)
    {
      if(isUnlocked || unlockOwned)
      {
        unlockField.text = unlockedText;
      } 
			else if(levelLock > 0)
      {
				unlockField.text = string.Format(levelLockedText, levelLock);
			} 
			else
      {
				// Example: a percentage of 85 becomes 0.85 and formats as 85%, so the text fills
				// {0} with the lock song's title plus a newline, {1} with the difficulty and {2}
				// with 85%.
				unlockField.text = string.Format(scoreLockedText, lockSongTitle + '\n', difficultyName, string.Format("{0:0%}", (percentage/100.0f)));
			}
    }
    else
    {
      unlockField.text = string.Empty;
    }

    // The controls change only when a matching product was found; otherwise they keep the disabled
    // defaults set by PopulateDisplay.
    if(buyProductID != INFO_NOT_SET)
    {
      buyCostField.text = songCost.ToString();
      buyCheck.enabled = songOwned;
      buyButton.interactable = !songOwned;
      buyDim.enabled = songOwned;
    }

    if(unlockProductID != INFO_NOT_SET)
    {
      unlockCostField.text = unlockCost.ToString();
      unlockCheck.enabled = unlockOwned || isUnlocked;
      // The unlock button stays clickable only for an unlockable song that is neither owned nor
      // unlocked.
      unlockButton.interactable = isUnlockable && !unlockOwned && !isUnlocked;
      unlockDim.enabled = unlockOwned || isUnlocked;
    }
	}
	
	public void PopulateDisplay(string uniqueSongName, string titleText, string artistText, string genreText, string bioText, bool isUnlockable, bool isUnlocked, Texture banner, int levelLock, string lockSongTitle, string difficultyName, float percentage, string itunes, string applemusic, string amazon, string spotify, string beatport, string bandcamp, string googleplaymusic, List<string> songpacks)
  {
    this.uniqueSongName = uniqueSongName;
		this.levelLock = levelLock;
		this.lockSongTitle = lockSongTitle;
		this.difficultyName = difficultyName;
		this.percentage = percentage;

		this.isUnlockable = isUnlockable;
		this.isUnlocked = isUnlocked;

		artistField.text = artistText;
		titleField.text = titleText;
    genreField.text = genreText;
		bioField.text = bioText;

		bannerImage.texture = banner;
    
    // Resetting fields.
		buyProductID = INFO_NOT_SET;
    unlockProductID = INFO_NOT_SET;
    unlockField.text = string.Empty;

    buyCostField.text = "0";
    buyCheck.enabled = false;
    buyButton.interactable = false;
    buyDim.enabled = true;

    unlockCostField.text = "0";
    // A song that cannot be unlocked shows the unlock check from the start.
    unlockCheck.enabled = !isUnlockable || isUnlocked;
    unlockButton.interactable = false;
    unlockDim.enabled = true;

    packButton.gameObject.SetActive(false);

    // Example: packs A and B give the label, a colon, then both names in cyan separated by a
    // comma. songpacks must not be null.
    if(songpacks.Count > 0)
    {
      packButton.gameObject.SetActive(true);
      packInfo.text = packLabelText;
      packInfo.text += ": ";
      for(int i = 0; i <= (songpacks.Count - 1); i++)
      {
        packInfo.text += "<color=#00FFFF>" + songpacks[i] + "</color>";
        if(i < songpacks.Count - 1)
        {
          packInfo.text += ", ";
        }
      }
    }

		// Every button is cleared to None, which hides it, before the links that are present are
		// packed from index 0 in a fixed order. Example: if only amazon and spotify are set, they
		// fill buttons 0 and 1; links beyond the array length are dropped.
		for(int s = 0; s < storeButtons.Length; s++){
			storeButtons[s].SetButton(UIMusicStoreButton.MusicStore.None, string.Empty);
		}
		int storeIndex = 0;

    if(!string.IsNullOrEmpty(itunes) && storeIndex < storeButtons.Length)
    {
      storeButtons[storeIndex].SetButton(UIMusicStoreButton.MusicStore.Itunes, itunes);
      storeIndex++;
    }

		if(!string.IsNullOrEmpty(applemusic) && storeIndex < storeButtons.Length)
    {
      storeButtons[storeIndex].SetButton(UIMusicStoreButton.MusicStore.AppleMusic, applemusic);
      storeIndex++;
    }

		if(!string.IsNullOrEmpty(amazon) && storeIndex < storeButtons.Length)
    {
			storeButtons[storeIndex].SetButton(UIMusicStoreButton.MusicStore.AmazonMP3, amazon);
			storeIndex++;
		}

		if(!string.IsNullOrEmpty(spotify) && storeIndex < storeButtons.Length)
    {
			storeButtons[storeIndex].SetButton(UIMusicStoreButton.MusicStore.Spotify, spotify);
			storeIndex++;
		}

		if(!string.IsNullOrEmpty(beatport) && storeIndex < storeButtons.Length)
    {
			storeButtons[storeIndex].SetButton(UIMusicStoreButton.MusicStore.Beatport, beatport);
			storeIndex++;
		}

		if(!string.IsNullOrEmpty(bandcamp) && storeIndex < storeButtons.Length)
    {
			storeButtons[storeIndex].SetButton(UIMusicStoreButton.MusicStore.Bandcamp, bandcamp);
			storeIndex++;
		}

    if(!string.IsNullOrEmpty(googleplaymusic) && storeIndex < storeButtons.Length)
    {
			storeButtons[storeIndex].SetButton(UIMusicStoreButton.MusicStore.GooglePlayMusic, googleplaymusic);
			storeIndex++;
		}

    // Both paths end in PopulateProductInfo, which overwrites the defaults set above.
    if(!IAPController.instance.productsPulled)
    {
      pullRoutine = IAPController.instance.StartCoroutine(PullProductInfo());
    }
    else
    {
	    PopulateProductInfo();
    }
	}
	
	/// <summary>
	/// Both buttons stay disabled until the popup is accepted or declined, so only one purchase
	/// flow can be pending.
	/// </summary>
	public void BuySong()
  {
    if(buyProductID != INFO_NOT_SET)
    {
      unlockButton.interactable = false;
      buyButton.interactable = false;

      // <sprite=18> is a TextMeshPro sprite tag appended to the cost. The cost is also passed as
      // productCost, so the insufficient popup receives this price.
      string buyChoice = IAPController.instance.products[buyProductID].GetCost() + " <sprite=18>";
      UIConfirmPopupController.Set(
      UIConfirmPopup.ConfirmType.BuyProductForCost,
      IAPController.instance.products[buyProductID].GetCost(),
      IAPController.instance.products[buyProductID].name, 
      buyChoice,
      AcceptBuySong,
      DeclineBuySong);

      UIConfirmPopupController.Show(UIConfirmPopup.ConfirmType.BuyProductForCost);
    }
	}
	
	public void AcceptBuySong()
  {
    // Gold is checked again here, at accept time, before IAPController is asked to buy.
    if(InGameCredits.GoldCredits >= IAPController.instance.products[buyProductID].GetCost())
    {
      IAPController.ProductPurchaseCallback buyCallback = new IAPController.ProductPurchaseCallback(BuySongCallback);
		  IAPController.instance.BuySong(buyProductID, buyCallback);
    }
    else
    {
      UIConfirmPopupController.ShowInsufficientPopup();
      DeclineBuySong();
    }
	}

  public void DeclineBuySong()
  {
    buyButton.interactable = true;

    if(unlockProductID != INFO_NOT_SET)
    {
      // The unlock button is re-enabled from current ownership, not from its state before the
      // popup opened.
      unlockButton.interactable = isUnlockable && !isUnlocked && !IAPController.instance.products[unlockProductID].GetOwned();
    }
  }
	
	public void BuySongCallback(IAPController.PurchaseResult result)
  {
    // this != null uses Unity's overloaded comparison, so a display destroyed before the purchase
    // finishes ignores the callback. The ID check ignores results for a song that is no longer
    // shown.
    if(result != null && this != null && gameObject != null &&
      result.product == buyProductID)
    {
		  buyCheck.enabled = result.success;
		  buyButton.interactable = !result.success; // if success is false, button should be enabled so you can buy again.
      buyDim.enabled = result.success;
      // Buying the song also marks the unlock as done.
      if(result.success)
      {
        unlockCheck.enabled = result.success;
		    unlockButton.interactable = !result.success; // if success is false, button should be enabled so you can buy again.
        unlockDim.enabled = result.success;
      }
	  }
	}

	public void UnlockSong()
  {
    if(unlockProductID != INFO_NOT_SET)
    {
      unlockButton.interactable = false;
      buyButton.interactable = false;

      string buyChoice = IAPController.instance.products[unlockProductID].GetCost() + " <sprite=18>";
      UIConfirmPopupController.Set(
      UIConfirmPopup.ConfirmType.BuyProductForCost,
      IAPController.instance.products[unlockProductID].GetCost(),
      IAPController.instance.products[unlockProductID].name, 
      buyChoice,
      AcceptUnlockSong,
      DeclineUnlockSong);

      UIConfirmPopupController.Show(UIConfirmPopup.ConfirmType.BuyProductForCost);
    }
	}
	
	public void AcceptUnlockSong()
  {
    if(InGameCredits.GoldCredits >= IAPController.instance.products[unlockProductID].GetCost())
    {
      IAPController.ProductPurchaseCallback buyCallback = new IAPController.ProductPurchaseCallback(UnlockSongCallback);
		  IAPController.instance.BuySongUnlock(unlockProductID, buyCallback);
    }
    else
    {
      UIConfirmPopupController.ShowInsufficientPopup();
      DeclineUnlockSong();
    }
	}
	
	public void DeclineUnlockSong()
  {
    unlockButton.interactable = true;

    if(buyProductID != INFO_NOT_SET)
    {
      buyButton.interactable = !IAPController.instance.products[buyProductID].GetOwned();
    }
  }
	
	public void UnlockSongCallback(IAPController.PurchaseResult result)
  {
    if(result != null && this != null && gameObject != null &&
     result.product == unlockProductID)
    {
		  unlockCheck.enabled = result.success;
		  unlockButton.interactable = !result.success; // if success is false, button should be enabled so you can buy again.
      unlockDim.enabled = result.success;

      // After a successful unlock of a song not yet bought, product info is reloaded so both
      // controls match IAPController's current ownership and cost.
      if(result.success && !buyCheck.enabled)
      {
        PopulateProductInfo();
      }
	  }
	}
}

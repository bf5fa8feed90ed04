/*
 * Routes static calls to one of four UIConfirmPopup instances, picked by ConfirmType, and to a
 * separate insufficient-credits popup, all through the controller held in a static field. Each
 * public static method does nothing until some controller has run Awake; after that it forwards to
 * a private instance method. Set configures both the chosen confirm popup and the insufficient
 * popup, so callers use it before Show, and ShowInsufficientPopup then displays the cost given to
 * the last Set. Start hides every popup, so none is open when the scene begins.
 */
using UnityEngine;

public class UIConfirmPopupController : MonoBehaviour
{
	/// <summary>
	/// Each Awake overwrites this, so if a scene has several controllers, the last one to wake
	/// receives every call.
	/// </summary>
	private static UIConfirmPopupController instance = null;
	
	[SerializeField] private UIConfirmPopup areYouSure;
	[SerializeField] private UIConfirmPopup buyProduct;
  [SerializeField] private UIConfirmPopup buyProductForCost;
  [SerializeField] private UIConfirmPopup multiBuy;
  [SerializeField] private UIInsufficientPopup insufficientCredits;
	
	private void Awake() 
  {
    instance = this;
	}
  
  private void Start() 
  {
    HideAllInternal();
	}

  private void SetInternal(UIConfirmPopup.ConfirmType popupType, string productName = null, string costName = null, UIConfirmPopup.ButtonDelegate accept = null, UIConfirmPopup.ButtonDelegate decline = null)
  {
    // A ConfirmType value outside these four cases falls through and no popup is touched; this
    // switch never reaches the insufficient popup.
    switch(popupType)
    {
      case UIConfirmPopup.ConfirmType.AreYouSure:
      areYouSure.Set(productName, costName, accept, decline);
      break;
      
      case UIConfirmPopup.ConfirmType.BuyProduct:
      buyProduct.Set(productName, costName, accept, decline);
      break;
     
      case UIConfirmPopup.ConfirmType.BuyProductForCost:
      buyProductForCost.Set(productName, costName, accept, decline);
      break;

      case UIConfirmPopup.ConfirmType.MultiBuy:
      multiBuy.Set(productName, costName, accept, decline);
      break;
    }
  }

  private void SetInternal(int productCost)
  {
    // Gold credits are read here, when Set runs, so the insufficient popup receives the balance at
    // that moment rather than when it is shown.
    insufficientCredits.Set(productCost, InGameCredits.GoldCredits);
  }

  /// <summary>
  /// productCost always goes to the insufficient popup, even for popup types with no cost, so a
  /// later ShowInsufficientPopup uses the figures from the most recent Set call.
  /// </summary>
  public static void Set(UIConfirmPopup.ConfirmType popupType, int productCost, string productName = null, string costName = null, UIConfirmPopup.ButtonDelegate accept = null, UIConfirmPopup.ButtonDelegate decline = null)
  {
    if(instance != null)
    {
      instance.SetInternal(popupType, productName, costName, accept, decline);
      instance.SetInternal(productCost);
    }
  }
  
  private void LocalizeInternal(UIConfirmPopup.ConfirmType popupType, string confirmText)
  {
    switch(popupType)
    {
      case UIConfirmPopup.ConfirmType.AreYouSure:
      areYouSure.Localize(confirmText);
      break;
      
      case UIConfirmPopup.ConfirmType.BuyProduct:
      buyProduct.Localize(confirmText);
      break;
     
      case UIConfirmPopup.ConfirmType.BuyProductForCost:
      buyProductForCost.Localize(confirmText);
      break;

      case UIConfirmPopup.ConfirmType.MultiBuy:
      multiBuy.Localize(confirmText);
      break;
    }
  }

  public static void Localize(UIConfirmPopup.ConfirmType popupType, string confirmText)
  {
    if(instance != null)
    {
      instance.LocalizeInternal(popupType, confirmText);
    }
  }

  /// <summary>
  /// Covers only BuyProduct, BuyProductForCost and the insufficient popup; AreYouSure and MultiBuy
  /// text must be set one at a time through Localize.
  /// </summary>
  public static void LocalizeAll(string buyProductConfirmText, string buyProductForCostConfirmText, string insufficientCreditsText)
  {
    if(instance != null)
    {
      instance.LocalizeAllInternal(buyProductConfirmText, buyProductForCostConfirmText, insufficientCreditsText);
    }
  }

  private void LocalizeAllInternal(string buyProductConfirmText, string buyProductForCostConfirmText, string insufficientCreditsText)
  {
    buyProduct.Localize(buyProductConfirmText);
    buyProductForCost.Localize(buyProductForCostConfirmText);
    insufficientCredits.Localize(insufficientCreditsText);
  }

  private void ShowInternal(UIConfirmPopup.ConfirmType popupType)
  {
    switch(popupType)
    {
      case UIConfirmPopup.ConfirmType.AreYouSure:
      areYouSure.Show();
      break;
      
      case UIConfirmPopup.ConfirmType.BuyProduct:
      buyProduct.Show();
      break;
      
      case UIConfirmPopup.ConfirmType.BuyProductForCost:
      buyProductForCost.Show();
      break;
      
      case UIConfirmPopup.ConfirmType.MultiBuy:
      multiBuy.Show();
      break;
    }
  }

  private void ShowInsufficientPopupInternal()
  {
    insufficientCredits.Show();
  }

  public static void ShowInsufficientPopup()
  {
    if(instance != null)
    {
      instance.ShowInsufficientPopupInternal();
    }
  }

  public static void Show(UIConfirmPopup.ConfirmType popupType)
  {
    if(instance != null)
    {
      instance.ShowInternal(popupType);
    }
  }

  private void HideInternal(UIConfirmPopup.ConfirmType popupType, bool autoDecline)
  {
    switch(popupType)
    {
      case UIConfirmPopup.ConfirmType.AreYouSure:
      areYouSure.Hide(autoDecline);
      break;
      
      case UIConfirmPopup.ConfirmType.BuyProduct:
      buyProduct.Hide(autoDecline);
      break;
      
      case UIConfirmPopup.ConfirmType.BuyProductForCost:
      buyProductForCost.Hide(autoDecline);
      break;
      
      case UIConfirmPopup.ConfirmType.MultiBuy:
      multiBuy.Hide(autoDecline);
      break;
    }
  }

  /// <summary>
  /// autoDecline is passed unchanged to the popup's Hide, while HideAll passes true for every
  /// confirm popup.
  /// </summary>
  public static void Hide(UIConfirmPopup.ConfirmType popupType, bool autoDecline)
  {
    if(instance != null)
    {
      instance.HideInternal(popupType, autoDecline);
    }
  }

  private void HideAllInternal()
  {
    areYouSure.Hide(true);
    buyProduct.Hide(true);
    buyProductForCost.Hide(true);
    multiBuy.Hide(true);
    insufficientCredits.Hide();
  }

  public static void HideAll()
  {
    if(instance != null)
    {
      instance.HideAllInternal();
    }
  }
}

#define USE_APPLOVIN

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using TapjoyUnity;

public class AdController : MonoBehaviour 
{
	private TJPlacement showOffers;

	public GameObject waitingForConfirmationUpper;
  public GameObject waitingForConfirmationLower;
	public GameObject waitingForVideoAdUpper;
  public GameObject waitingForVideoAdLower;
	public GameObject waitingForPartnerOfferUpper;
  public GameObject waitingForPartnerOfferLower;
	public static bool waitingForAdCredit = false;

  public static bool inDialogue = false;

  private float prevVolume;

  private GameObject tapjoyObject;

  private StringBuilder userID = new StringBuilder(10);

  public static AdController instance = null;

  void Awake () 
	{
    instance = this;

    tapjoyObject = GameObject.FindGameObjectWithTag( "Tapjoy" );

		// Set the connection listener.
		Tapjoy.OnConnectSuccess += HandleConnectSuccess;

		// Set the placement event listener.
		TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;

#if USE_APPLOVIN
		AppLovin.SetSdkKey("YOUR_APPLOVIN_SDK_KEY");
		AppLovin.InitializeSdk();
    AppLovin.SetUnityAdListener ( this.gameObject.name );
#endif
    HideWaitingForConfirmation ();
	}

  void OnDestroy ()
  {
    Tapjoy.OnConnectSuccess -= HandleConnectSuccess;
    TJPlacement.OnContentDismiss -= HandlePlacementContentDismiss;
  }

  public static void ToggleTapjoyConnection ( bool active )
  {
    if (instance != null) 
    {
      instance.ToggleTJConnection ( active );
    }
  }

  private void ToggleTJConnection ( bool active )
  {
    if (tapjoyObject != null) 
    { 
      tapjoyObject.SetActive ( active ); 
    }
  }

	public void HandlePlacementContentDismiss (TJPlacement placement) 
	{
#if USE_APPLOVIN
    AudioListener.volume = prevVolume;
    placement.RequestContent();
    StartCoroutine ( RequestCurrencyUpdate ( 10.0f, 12 ) );
#endif
	}

  IEnumerator RequestCurrencyUpdate ( float delayBetweenTries, int numTries )
  {
    int currentCredits = InGameCredits.GoldCredits;

    while (numTries > 0 && currentCredits == InGameCredits.GoldCredits)
    {
      yield return StartCoroutine ( InGameCredits.GetCredits ( this ));
      if (currentCredits == InGameCredits.GoldCredits) 
        yield return new WaitForSeconds ( delayBetweenTries );

      numTries--;
    }

    // don't tell them if they have the same amount of coins
    if (currentCredits < InGameCredits.GoldCredits) 
    {
      HideWaitingForConfirmation();
      IAPController.instance.PlayCoinPurchaseEffects();
    }
  }

  // Connection event listener.
  public void HandleConnectSuccess()
  {
#if USE_APPLOVIN
    AppLovin.LoadRewardedInterstitial();

    showOffers = TJPlacement.CreatePlacement("hit_show_offers");
    showOffers.RequestContent ();
#endif

    userID.Length = 0;
    SetUserID ();
  }

  public static void SetNewUserID ()
  {
    if (instance != null) 
    { 
      instance.SetUserID (); 
    }
  }

  public static void ShowOffers ()
  {
    if (instance != null) 
    { 
      instance.OnHitShowOffers (); 
    }
  }

  public static void WatchVideo ()
  {
    if (instance != null) 
    { 
      instance.OnHitWatchVideo (); 
    }
  }

  void SetUserID ()
  {
    if (InGameCredits.CurrentPlayerID != 0)
    {
      if (userID.ToString () != InGameCredits.CurrentPlayerID.ToString () && Tapjoy.IsConnected)
      {
        userID.Length = 0;
        userID.Append ( InGameCredits.CurrentPlayerID.ToString () );
        Tapjoy.SetUserID (userID.ToString());

        if (showOffers != null) 
        { 
          showOffers.RequestContent (); 
        }
      }
    }

#if USE_APPLOVIN
    if (InGameCredits.CurrentPlayerID != 0)
    {
      // only re-up the MID if its changed, that way tapjoy callback only has to be created once (since no longer have to start/end dialog for setting MID)
      if (userID.ToString () != InGameCredits.CurrentPlayerID.ToString ())
      {
        userID.Length = 0;
        userID.Append ( InGameCredits.CurrentPlayerID.ToString () );
      }
      AppLovin.SetRewardedVideoUsername ( userID.ToString() );
      AppLovin.LoadRewardedInterstitial ();
    }
#endif
  }

  void onAppLovinEventReceived(string ev) 
  {
#if USE_APPLOVIN
    // Received a rewarded video completion callback
    if ( ev.Contains( "REWARDAPPROVEDINFO" ) ) 
    {
      var splitEvent = ev.Split('|');
      double revenue = double.Parse (splitEvent[1]);
      string currency = splitEvent[2];
    } 
    else if (ev.Contains ("LOADEDREWARDED")) {}
    else if (ev.Contains ("LOADREWARDEDFAILED")) {} 
    else if ( ev.Contains ("HIDDENREWARDED")) 
    {
      AppLovin.LoadRewardedInterstitial();
      AudioListener.volume = prevVolume;
      StartCoroutine ( RequestCurrencyUpdate ( 10.0f, 12 ) );
    }
#endif
  }

  public void ShowWaitingForConfirmation ( bool forVideos )
	{
		waitingForConfirmationUpper.SetActive (true);
    waitingForConfirmationLower.SetActive (true);

		if (forVideos) 
    {
      waitingForVideoAdUpper.SetActive (true);
      waitingForVideoAdLower.SetActive (true);
      waitingForPartnerOfferUpper.SetActive (false);
      waitingForPartnerOfferLower.SetActive (false);
    } 
    else 
    {
      waitingForVideoAdUpper.SetActive (false);
      waitingForVideoAdLower.SetActive (false);
      waitingForPartnerOfferUpper.SetActive (true);
      waitingForPartnerOfferLower.SetActive (true);
    }

    waitingForAdCredit = true;
	}

	public void HideWaitingForConfirmation ()
	{
		waitingForConfirmationUpper.SetActive (false);
    waitingForConfirmationLower.SetActive (false);
		waitingForAdCredit = false;
	}

	public void OnHitWatchVideo()
	{
    SetUserID ();
#if USE_APPLOVIN
    if (AppLovin.IsIncentInterstitialReady ()) 
    {
      inDialogue = true;
      AppLovin.ShowRewardedInterstitial ();
      prevVolume = AudioListener.volume;
      AudioListener.volume = 0;
    }
#endif
  }

	public void OnHitShowOffers()
	{
    SetUserID ();
		if (Tapjoy.IsConnected)
		{
			// Full Screen Content
			if (showOffers != null)
			{
				if (showOffers.IsContentReady())
				{
					if (showOffers.IsContentAvailable())
					{
            inDialogue = true;
						ShowWaitingForConfirmation ( false );
            showOffers.ShowContent();
            prevVolume = AudioListener.volume;
            AudioListener.volume = 0;
					} 
				}
			}
		}
    else 
    {
      Tapjoy.Connect ();
    }

	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Random = UnityEngine.Random;

[System.Serializable]

public class titlescreen : MonoBehaviour {
 public string[] defaultRegionTags;
 public string[] commonRandomTags;
 public string[] rareRandomTags;
 
 public TextMeshProUGUI tagline;
 public TextMeshProUGUI startText;
 public Image whiteSplash;

 public TextMeshProUGUI versionText;
 public Transform calibrationWindow;

 public Transform controlOptionWindow;
 public UnityEngine.UI.Image[] controlOptionImages;
 private Coroutine[] controlOptionCoroutines = new Coroutine[2];

 public Image arcadeScannerDisabledImage;
 public Button arcadeScannerButton;

 public Transform socialMediaWindow;
 public AnimationCurve fadeOut;
 public bool firstTimePlaying;
 double startFadeTime;
 public bool makingStartingSelections;
 public bool madeControlOptionSelection;

 public string[] presetDevices = new string[]{};

 public virtual void Awake(){
  // A missing key counts as a first play, so a fresh install shows the control and calibration
  // prompts.
  firstTimePlaying = !SaveData.HasKey("first-time-playing") || SaveData.GetInt("first-time-playing") == 1;
  // A missing or 1 "temp-first-time-reset" forces the first-time flow once, then it is set to 0 so
  // later launches follow "first-time-playing".
  if (!SaveData.HasKey("temp-first-time-reset") || SaveData.GetInt("temp-first-time-reset") == 1){
   firstTimePlaying = true;
   SaveData.SetInt("temp-first-time-reset", 0);
   SaveData.Save();
  }
  SaveData.SetInt("first-time-playing", firstTimePlaying ? 1 : 0);
  SaveData.Save();
  // Both windows start hidden; DisplayControllerChoice and DisplayCalibrationSuggestion turn them
  // on.
  controlOptionWindow.gameObject.SetActive(false);
  calibrationWindow.gameObject.SetActive(false);

  // check if we can use qr code scanner on device
  if (!QRArcadeScanner.HasValidCamera())
   SetArcadeScanner(false);
 }

 public virtual void SetArcadeScanner(bool active)
 {
  arcadeScannerDisabledImage.enabled = !active;
  arcadeScannerButton.interactable = active;
 }

 public virtual void Start(){ 
  Lang.SetDefaultLanguage();
  // -1 keeps the screen from sleeping while the title waits for input.
  UnityEngine.Screen.sleepTimeout = -1;
  int gamesPlayed = SaveData.GetInt("Games", 0);
  int regionCode = SaveData.GetInt("regioncode", 0);
  string regionTag = null;
  // Players under 20 games always get the region tag, otherwise half the time. Random.Range with
  // int bounds excludes the upper one, so (0, 2) gives 0 or 1.
  if (gamesPlayed < 20 || UnityEngine.Random.Range(0, 2) == 0) {
   // A region code past the end of the array falls back to the first tag, so defaultRegionTags
   // must have at least one entry.
   if (defaultRegionTags.Length-1 >= regionCode) {
    regionTag = defaultRegionTags[regionCode];
   } else {
    regionTag = defaultRegionTags[0];
   }
  } else {
   // Past 200 games, 1 in 100 taglines comes from the rare list, e.g. 0.5 × 0.01 = 0.5% of
   // launches overall.
   if (gamesPlayed > 200 && UnityEngine.Random.Range(0, 100) == 0){
    regionTag = rareRandomTags[UnityEngine.Random.Range(0, rareRandomTags.Length)];
   } else {
    regionTag = commonRandomTags[UnityEngine.Random.Range(0, commonRandomTags.Length)];
   }
  }
  tagline.text = regionTag;
 }

 public virtual void OnHitArcadeLogin() {
  // Note: We have to do a double scene change here. Primarily this is because we hang on "Checking for updates" long enough for Unity's
  // garbage collector to have a chance to do its thing and kill our singleton options manager. Doing it with two scene transaction resets the
  // heap and serves as a better option over trying to inject a few frames here to give garbage collector a chance to do its thing.
  SceneManager.LoadScene(HelperConsts.TRANSITION_SCENE); // Load options in order to get that set up
  SceneManager.LoadScene(HelperConsts.ARCADE_LOGIN_SCENE); // Go to song select -- this triggers it to load the login screen
 }

 public virtual void Update() {
  CheckStartButtonText();
  // Rebuilt every frame, so a later change to the local version or language shows at once.
  versionText.text = Lang.Str("title_version", BundleVersionCheck.GetLocalVersion());
 }

 public virtual void CheckStartButtonText() {
  if(BundleVersionCheck.Ready()){
   if(BundleVersionCheck.UpToDate()){
    // Comparing before assigning skips setting the TextMeshPro text when it is unchanged.
    if(startText.text != Lang.Str("title_start"))
     startText.text = Lang.Str("title_start");
   } else {
    if(startText.text != Lang.Str("title_updateneeded"))
      startText.text = Lang.Str("title_updateneeded");
   }
  } else {
   if(startText.text != Lang.Str("title_checkversion"))
    startText.text = Lang.Str("title_checkversion");
  }
 }

 public virtual IEnumerator StartupGame() {
  socialMediaWindow.gameObject.SetActive(false);
  GlobalVars.numVersion = BundleVersionCheck.GetVersionCode(BundleVersionCheck.GetLocalVersion()).ToString();
  // now start actually loading our game, play a whitesplash stage so app doesn't freeze on us
  startFadeTime = PreciseTime.time;
  whiteSplash.gameObject.SetActive(true);
  //Lets get the white square thing to fade into the game.
  whiteSplash.color = new Color(whiteSplash.color.r, whiteSplash.color.g, whiteSplash.color.b, 0);
  // The loop ends only when the curve reaches alpha 1, so fadeOut must climb to at least 1, or the
  // coroutine never leaves this loop.
  while(whiteSplash.color.a < 1){
   double evalPoint = PreciseTime.time - startFadeTime;
   // The curve is sampled in seconds since the fade began.
   whiteSplash.color = new Color(whiteSplash.color.r, whiteSplash.color.g, whiteSplash.color.b, fadeOut.Evaluate((float)evalPoint));  
   yield return null;
  }
  //When the fade is done, just go.
  SceneManager.LoadScene(HelperConsts.TRANSITION_SCENE);
  // Scene 5 is loaded first as the options scene, as in OnHitArcadeLogin, and then scene 1; both
  // calls finish in the same frame.
  SceneManager.LoadScene(HelperConsts.STARTUP_SCENE);
 }

 public virtual bool IsAPresetDevice(string name)
 {
  for(int i = 0; i < presetDevices.Length; i++)
   if(name == presetDevices[i])
    return true;
  return false;
 }

 public virtual void OnHitAcceptCalibrate()
 {
  Startup.loadCalibration = true;
  StartCoroutine(StartupGame());
 }

 public virtual void OnHitRefuseCalibrate()
 {
  // Push values onto defaults
  firstTimePlaying = false;
  // Refusing calibration closes the first-time flow, so later launches go straight to StartupGame.
  SaveData.SetInt("first-time-playing", firstTimePlaying ? 1 : 0);
  SaveData.Save();

  Startup.loadCalibration = false;
  StartCoroutine(StartupGame());
 }

 public virtual void ControlOptionSelect(int controlType)
 {
  GlobalVars.firstStartupValue = controlType;
  madeControlOptionSelection = true;
 }

 public virtual void DisplayControllerChoice() {
  // The window starts 2000 units to the right and tweens 2000 back, ending where it was placed.
  controlOptionWindow.localPosition = new Vector3(controlOptionWindow.localPosition.x + 2000, controlOptionWindow.localPosition.y, controlOptionWindow.localPosition.z);
  StartCoroutine(Helpers.TweenObjectX(controlOptionWindow, -2000, 0.5f, this));
  controlOptionWindow.gameObject.SetActive(true);
  // The handles are kept so HideControllerChoice can stop the flashing before sliding the window
  // out.
  controlOptionCoroutines[0] = StartCoroutine(Helpers.FlashImage(controlOptionImages[0], controlOptionImages[0].color, Color.cyan));
  controlOptionCoroutines[1] = StartCoroutine(Helpers.FlashImage(controlOptionImages[1], controlOptionImages[1].color, Color.cyan));
 }

 public virtual IEnumerator HideControllerChoice() {
  if(controlOptionCoroutines[0] != null){
   StopCoroutine(controlOptionCoroutines[0]);
   controlOptionCoroutines[0] = null;
  }
  if(controlOptionCoroutines[1] != null){
   StopCoroutine(controlOptionCoroutines[1]);
   controlOptionCoroutines[1] = null;
  }
  // Waits for the slide-out before hiding the window, so it doesn't vanish mid-tween.
  yield return StartCoroutine(Helpers.TweenObjectX(controlOptionWindow, -2000, 0.5f, this));
  controlOptionWindow.gameObject.SetActive(false);
 }

 public virtual void DisplayCalibrationSuggestion() {
  calibrationWindow.localPosition = new Vector3(calibrationWindow.localPosition.x + 2000, calibrationWindow.localPosition.y, calibrationWindow.localPosition.z);
  StartCoroutine(Helpers.TweenObjectX(calibrationWindow, -2000, 0.5f, this));
  calibrationWindow.gameObject.SetActive(true);
 }

 public virtual void TouchStartButton()
 {
  // This guard stops a second tap from starting another first-time flow while the player is
  // choosing.
  if(!makingStartingSelections)
   StartCoroutine(OnHitStartButton());
 }

 public virtual IEnumerator OnHitStartButton() {
  // Taps are ignored until the version check is ready.
  if(BundleVersionCheck.Ready()){
   if(BundleVersionCheck.UpToDate()){
    if(firstTimePlaying){
     makingStartingSelections = true;
     DisplayControllerChoice();
     while(!madeControlOptionSelection) yield return null; // wait till player has made a selection
     StartCoroutine(HideControllerChoice());
     String deviceModel = SystemInfo.deviceModel;
     // Devices in presetDevices skip the calibration prompt and go straight in with calibration
     // off.
     if(IsAPresetDevice(deviceModel))
      OnHitRefuseCalibrate();
     else
      DisplayCalibrationSuggestion();
    } else {
     // Returning players skip the selection windows.
     StartCoroutine(StartupGame());
    }
   } else {
    // goto play store to update
    Application.OpenURL("market://details?id=com.example.neonfm");
   }
  }
 }

 public virtual void OpenArcadeFinder()
 {
  Application.OpenURL("https://www.google.com/maps/d/edit?mid=MAP_ID_PLACEHOLDER&usp=sharing");
 }
}

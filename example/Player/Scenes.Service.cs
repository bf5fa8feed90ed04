using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Scene 4, the service menu: Service on "Service Settings" (its Awake switches the screen to options only
/// under that name) with its menu texts (language keys; "*" marks a header, an empty row is skipped), the
/// arcade pages' parts and the mobile menus' parts; the scene's camera (SwitchScreen fits it around the menu
/// strip) and the cabinet lights that the button test flashes.
/// </summary>
public static partial class Scenes
{
	public static Service service;

	static void BuildService()
	{
		GameObject cameraObject = Create("Main Camera", null, typeof(Camera), typeof(SetCameraToAspectRatio));
		cameraObject.tag = "MainCamera";
		Create("Lights", null, typeof(Lights));

		service = Create<Service>("Service Settings", null);
		Transform t = service.transform;

		// The arcade pages, by activeMenuPage: 0 main, 1 button test, 2 coins, 3 tickets, 4 game options,
		// 5 network, 6 debug, 7 video test, 8 bookkeeping. Rows are those the Navigate methods act on.
		service.menuScreens = Parts("menuScreen", t, 9);
		service.mainMenuText = new string[] {
			"serv_head_main", "serv_main_bookkeeping", "serv_main_videotest", "serv_main_inputtest", "serv_main_coinoptions",
			"serv_main_ticketoptions", "serv_main_gameoptions", "serv_main_networkoptions", "", "serv_main_resetsettings", "",
			"serv_main_language", "serv_main_freeplay", "serv_main_playmenutheme", "serv_main_attractvolume", "serv_main_mainvolume", "",
			"serv_main_videooffset", "serv_main_inputoffset", "", "serv_main_resetcredits", "", "serv_returntogame" };
		service.inputMenuText = new string[] { "serv_main_inputtest" };
		service.coinMenuText = new string[] {
			"serv_main_coinoptions", "serv_coin_creditscoins", "serv_coin_extracredits", "serv_coin_maxcredits", "",
			"serv_coin_premiumcredits", "", "serv_coin_value", "serv_coin_currency" };
		service.ticketMenuText = new string[] {
			"serv_main_ticketoptions", "serv_ticket_enabled", "serv_ticket_hardmode", "serv_ticket_winnertakesall", "serv_ticket_roulettemode",
			"serv_ticket_skillmode", "", "serv_ticket_spinsmax", "serv_ticket_averageperspin", "serv_ticket_prizemultiplier",
			"serv_ticket_prizejackpot", "", "", "serv_ticket_mintickets", "serv_ticket_maxtickets", "", "", "", "", "", "serv_ticket_testdispenser" };
		service.gameMenuText = new string[] {
			"serv_main_gameoptions", "serv_game_loweronfail", "serv_game_changecoloreasy", "serv_game_changespeedeasy", "serv_game_canquit",
			"serv_game_graceperiod", "serv_game_gracescredit", "serv_game_quitafter", "serv_game_unpaidsearch", "serv_game_timeselect",
			"serv_game_timereplay", "serv_game_attractpopular", "serv_game_mascots", "serv_game_unlockallsongs" };
		service.networkMenuText = new string[] { "serv_main_networkoptions", "serv_net_networkmode", "serv_net_refreshnetworks", "", "*serv_net_availablenetworks" };
		// The rows as they stand before any scan (ListWirelessNetworks rebuilds them), with slots for the
		// empty and back rows that SwitchScreen appends.
		service.newNetworkMenuText = (string[])service.networkMenuText.Clone();
		service.newNetworkMenuOptions = new string[service.newNetworkMenuText.Length + 2];
		service.debugMenuText = new string[] { "serv_head_debug" };
		service.videoMenuText = new string[] { "serv_main_videotest" };
		service.bookkeepingMenuText = new string[] { "serv_main_bookkeeping" };
		service.genericText = new string[] {
			"serv_yes", "serv_no", "serv_return", "serv_net_connected", "serv_net_failed", "serv_net_connecting",
			"serv_net_hiddennetwork", "serv_net_unencrypted", "serv_net_encrypted", "serv_net_connectedto" };
		service.instructionsText = new string[] {
			"serv_instructions", "serv_instructions_input", "serv_instructions_redorblue", "serv_net_connectionattempt",
			"serv_instructions", "serv_net_connectionfailed" };
		Color grey = new Color(0.5f, 0.5f, 0.5f);
		service.menuColors = new Color[] { Color.white, Color.yellow, grey, grey, Color.cyan, grey, Color.green };

		// Button test: lanes 0-4 are lit through their second material, the others through an Image.
		service.buttonGraphics = new GameObject[12];
		for (int i = 0; i < service.buttonGraphics.Length; i++)
		{
			GameObject button = Create("buttonGraphic" + i, t, i < 5 ? typeof(MeshRenderer) : typeof(Image));
			if (i < 5)
				button.GetComponent<MeshRenderer>().sharedMaterials = Blanks<Material>("buttonMaterial", 2);
			service.buttonGraphics[i] = button;
		}
		service.buttonHardwareOffset = Parts<TextMesh>("buttonHardwareOffset", t, 5);
		service.buttonHardwareOffsetValues = new int[5];

		service.ticketObject = Parts("ticketObject", t, 6);
		service.ticketValues = Parts<TextMesh>("ticketValue", t, 6);
		service.ticketChancesPercent = Parts<TextMesh>("ticketChancePercent", t, 6);
		service.ticketChancesFraction = Parts<TextMesh>("ticketChanceFraction", t, 6);

		service.networkWireSignal = Parts<Image>("networkWireSignal", t, service.maxNetworks);
		service.networkSignalTextures = Blanks<Sprite>("networkSignal", 4);
		service.networkEnterButton = Parts("networkEnterButton", t, 5);
		service.videoMenuImages = Parts("videoMenuImage", t, 8);

		// The mobile menus, by mobileCurrentMenu: 0 main, 1 menu list, 2 graphics, 3 gameplay, 4 controls,
		// 5 debug, 6 system.
		service.mobileMenuScreens = Parts("mobileMenuScreen", t, 7);
		service.mobileMainOptionFields = Parts<InputField>("mobileMainOptionField", t, 2);
		service.mobileGraphicsOptions = Parts<Image>("mobileGraphicsOption", t, 8);
		service.mobileGameplayOptions = Parts<Image>("mobileGameplayOption", t, 8);
		service.mobileControlLabels = Parts<TextMeshProUGUI>("mobileControlLabel", t, 12);
		service.mobileControlOptions = Parts<Image>("mobileControlOption", t, 3);
		service.mobileControlDisplays = Parts("mobileControlDisplay", t, 4);
		service.mobileDebugOptions = Parts<Image>("mobileDebugOption", t, 3);
		service.mobileSystemOptions = Parts<Image>("mobileSystemOption", t, 4);
		service.mobileIcons = Blanks<Sprite>("mobileIcon", 9);
		service.screenPreviewImages = Blanks<Sprite>("screenPreview", 4);
	}
}
